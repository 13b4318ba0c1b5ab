using Kernys.Bson;

/// <summary>
/// Decodes a reply whose payload is one logout URL string.
/// </summary>
public sealed class ClientCmdLogoutUrl : BaseClientCmd
{
    public string logoutUrl;

    public override void Decode(BSONObject obj)
    {
        this.id = obj["id"].int32Value;
        this.meta = obj["meta"].stringValue;
        this.errorCode = (int)obj["errorCode"];
        // Read without an isNone check, so the key is expected to be present.
        this.logoutUrl = obj["logoutUrl"].stringValue;
    }
}
