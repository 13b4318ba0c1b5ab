/*
 * Decodes a replay list update: after the header, each element of the battles array becomes a
 * ReplayBattleDAO, added in array order.
 */
using System.Collections.ObjectModel;
using Kernys.Bson;

public sealed class ClientCmdBattleReplayUpdate : BaseClientCmd
{
    public Collection<ReplayBattleDAO> battles;

    public override void Decode(BSONObject obj)
    {
        this.id = obj["id"].int32Value;
        this.meta = obj["meta"].stringValue;
        this.errorCode = (int)obj["errorCode"];

        // Without a battles entry the field remains null rather than holding an empty collection.
        if (!obj["battles"].isNone)
        {
            this.battles = new Collection<ReplayBattleDAO>();
            BSONArray array = (BSONArray)obj["battles"];
            for (int i = 0; i < array.Count; ++i)
            {
                ReplayBattleDAO battle = new ReplayBattleDAO();
                battle.Decode(array[i]);
                this.battles.Add(battle);
            }
        }
    }
}
