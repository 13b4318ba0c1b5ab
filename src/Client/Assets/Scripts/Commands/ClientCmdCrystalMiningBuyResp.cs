/*
 * Decodes the reply to a mining purchase: header fields and crystalMiningQualitySize, read as an
 * integer without an isNone check.
 */
using Kernys.Bson;

public sealed class ClientCmdCrystalMiningBuyResp : BaseClientCmd
{
    public int crystalMiningQualitySize;

    public override void Decode(BSONObject obj)
    {
        this.id = obj["id"].int32Value;
        this.meta = obj["meta"].stringValue;
        this.errorCode = (int)obj["errorCode"];

        this.crystalMiningQualitySize = (int)obj["crystalMiningQualitySize"];
    }
}
