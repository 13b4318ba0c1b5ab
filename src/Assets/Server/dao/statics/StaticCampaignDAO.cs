/*
 * Decodes one static campaign. It holds an id, a name reference, a meta string, a follower int,
 * and an opponents list in which each entry is decoded as a MetaBattleUserDAO with its own
 * optional loot.
 */
using System.Collections.ObjectModel;
using Kernys.Bson;

public sealed class StaticCampaignDAO : BaseDAO {

	public int _id;
	public int name_ref;
	public string meta;

	public Collection<MetaBattleUserDAO> opponents;
	public int follower;

	public StaticCampaignDAO() {
	}
	
	public override void Decode(BSONValue obj) {
		_id = (int)obj["_id"];
		name_ref = (int)obj["name_ref"];
		meta = (string)obj["meta"];
		follower = (int)obj["follower"];
		
		// Unlike the optional lists in other DAOs, opponents is always created and read without an
		// isNone check.
		opponents = new Collection<MetaBattleUserDAO>();
		BSONArray battleUsersArr = (BSONArray)obj["opponents"];
		for (int i = 0; i < battleUsersArr.Count; i++) {
			MetaBattleUserDAO dao = new MetaBattleUserDAO();
			dao.Decode(battleUsersArr[i]);
			opponents.Add(dao);
		}
	}
}
