/*
 * Decodes the crystal mining reply: header fields plus crystal loot, which stays null when its
 * entry reports isNone, so callers must check it before use.
 */
using Kernys.Bson;

public sealed class ClientCmdCrystalMineResp : BaseClientCmd
{
    public CrystalLootDAO crystalLoot;

    public override void Decode(BSONObject obj)
    {
        this.id = obj["id"].int32Value;
        this.meta = obj["meta"].stringValue;
        this.errorCode = (int)obj["errorCode"];

        if (!obj["crystalLoot"].isNone)
        {
            this.crystalLoot = new CrystalLootDAO();
            this.crystalLoot.Decode(obj["crystalLoot"]);
        }
    }
}
