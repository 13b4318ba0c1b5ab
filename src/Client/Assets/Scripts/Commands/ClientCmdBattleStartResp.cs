/*
 * Decodes the battle start reply: header fields, the battle reference and an integer seed, both
 * read without isNone checks.
 */
using Kernys.Bson;

public sealed class ClientCmdBattleStartResp : BaseClientCmd
{
    public string battleRef;
    public int seed;

    public override void Decode(BSONObject obj)
    {
        this.id = obj["id"].int32Value;
        this.meta = obj["meta"].stringValue;
        this.errorCode = (int)obj["errorCode"];

        this.battleRef = (string)obj["battleRef"];
        this.seed = (int)obj["seed"];
    }
}
