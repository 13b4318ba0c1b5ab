/*
 * Decodes the reply to a building swap: header fields plus the source and destination building
 * ids, both read as integers without isNone checks.
 */
using Kernys.Bson;

public sealed class ClientCmdBuildingSwapResp : BaseClientCmd
{
    public int srcBuildingId;
    public int destBuildingId;

    public override void Decode(BSONObject obj)
    {
        this.id = obj["id"].int32Value;
        this.meta = obj["meta"].stringValue;
        this.errorCode = (int)obj["errorCode"];

        this.srcBuildingId = (int)obj["srcBuildingId"];
        this.destBuildingId = (int)obj["destBuildingId"];
    }
}
