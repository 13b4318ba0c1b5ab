/*
 * Decodes the arena overview reply: header fields, the player's rank, and two optional lists of
 * battle users, arena users and top users, each decoded element by element into a new collection.
 */
using System.Collections.ObjectModel;
using Kernys.Bson;

public sealed class ClientCmdArenaOverviewResp : BaseClientCmd
{
    public Collection<MetaBattleUserDAO> arenaUsers;
    public Collection<MetaBattleUserDAO> topUsers;
    public int rank;

    public override void Decode(BSONObject obj)
    {
        this.id = obj["id"].int32Value;
        this.meta = obj["meta"].stringValue;
        this.errorCode = (int)obj["errorCode"];

        // rank is read without an isNone check, unlike the two lists below.
        this.rank = (int)obj["rank"];

        if (!obj["arenaUsers"].isNone)
        {
            this.arenaUsers = new Collection<MetaBattleUserDAO>();
            BSONArray array = (BSONArray)obj["arenaUsers"];
            for (int i = 0; i < array.Count; ++i)
            {
                MetaBattleUserDAO arenaUser = new MetaBattleUserDAO();
                arenaUser.Decode(array[i]);
                this.arenaUsers.Add(arenaUser);
            }
        }

        // Same pattern as arenaUsers: a missing entry leaves topUsers null, and an empty array
        // leaves it empty.
        if (!obj["topUsers"].isNone)
        {
            this.topUsers = new Collection<MetaBattleUserDAO>();
            BSONArray array = (BSONArray)obj["topUsers"];
            for (int i = 0; i < array.Count; ++i)
            {
                MetaBattleUserDAO topUser = new MetaBattleUserDAO();
                topUser.Decode(array[i]);
                this.topUsers.Add(topUser);
            }
        }
    }
}
