/*
 * Decodes the mobile registration reply: header fields, the user name and a loginReq flag, with id
 * and meta read through casts rather than typed accessors.
 */
using Kernys.Bson;

public class ClientCmdRegisterMobileResp : BaseClientCmd
{
    public string userName;
    public bool loginReq;

    public override void Decode(BSONObject obj)
    {
        this.id = (int)obj["id"];
        this.meta = (string)obj["meta"];
        this.errorCode = (int)obj["errorCode"];

        this.userName = (string)obj["userName"];
        this.loginReq = obj["loginReq"].boolValue;
    }
}
