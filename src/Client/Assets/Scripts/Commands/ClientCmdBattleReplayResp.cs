/*
 * Decodes the reply to a battle replay request: header fields plus one battle, which stays null
 * when its entry reports isNone.
 */
using Kernys.Bson;

public sealed class ClientCmdBattleReplayResp : BaseClientCmd
{
    public BattleDAO battle;

    public override void Decode(BSONObject obj)
    {
        this.id = obj["id"].int32Value;
        this.meta = obj["meta"].stringValue;
        this.errorCode = (int)obj["errorCode"];

        if (!obj["battle"].isNone)
        {
            this.battle = new BattleDAO();
            this.battle.Decode(obj["battle"]);
        }
    }
}
