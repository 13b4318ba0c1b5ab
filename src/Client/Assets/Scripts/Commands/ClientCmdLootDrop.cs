/*
 * Decodes a loot drop message: header fields plus a lootId read as an integer without an isNone
 * check.
 */
using Kernys.Bson;

public sealed class ClientCmdLootDrop : BaseClientCmd
{
    public int lootId;

    public override void Decode(BSONObject obj)
    {
        this.id = obj["id"].int32Value;
        this.meta = obj["meta"].stringValue;
        this.errorCode = (int)obj["errorCode"];
        this.lootId = (int)obj["lootId"];
    }
}
