/*
 * Decodes an error message from the server: header fields plus a message string read through
 * stringValue.
 */
using Kernys.Bson;

public class ClientCmdMessageException : BaseClientCmd
{
    public string message;

    public override void Decode(BSONObject obj)
    {
        this.id = obj["id"].int32Value;
        this.meta = obj["meta"].stringValue;
        this.errorCode = (int)obj["errorCode"];
        this.message = obj["message"].stringValue;
    }
}
