/*
 * Decodes a keep-alive message: header fields plus cmdId, an integer read without an isNone check.
 */
using Kernys.Bson;

public sealed class ClientCmdKeepAlive : BaseClientCmd
{
    public int cmdId;

    public override void Decode(BSONObject obj)
    {
        this.id = obj["id"].int32Value;
        this.meta = obj["meta"].stringValue;
        this.cmdId = (int)obj["cmdId"];
        this.errorCode = (int)obj["errorCode"];
    }
}
