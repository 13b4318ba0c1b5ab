/*
 * Decodes the mobile portal login reply: header fields, a portal id, a username and a
 * loginRequired flag, all read without isNone checks, with id and meta taken through casts.
 */
using Kernys.Bson;

public class ClientCmdPortalLoginMobileResp : BaseClientCmd
{
    public int portalId;
    public string username;
    public bool loginRequired;

    public override void Decode(BSONObject obj)
    {
        this.id = (int)obj["id"];
        this.meta = (string)obj["meta"];
        this.portalId = (int)obj["portalId"];
        this.username = (string)obj["username"];
        this.errorCode = (int)obj["errorCode"];

        this.loginRequired = obj["loginRequired"].boolValue;
    }
}
