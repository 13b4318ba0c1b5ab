/*
 * Decodes a logout message, which carries only the id, meta and errorCode header.
 */
using Kernys.Bson;

public sealed class ClientCmdLogout : BaseClientCmd
{
    public override void Decode(BSONObject obj)
    {
        this.id = obj["id"].int32Value;
        this.meta = obj["meta"].stringValue;
        this.errorCode = (int)obj["errorCode"];
    }
}
