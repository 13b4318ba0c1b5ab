/*
 * Same scalar fields and optional loot as BattleUserDAO, without buildings or crystals.
 * StaticCampaignDAO decodes its opponents with it.
 */
using Kernys.Bson;

public sealed class MetaBattleUserDAO : BaseDAO {

	public string id;
	public string name;
	public int level;
	public int rank;

	public LootDAO loot;

	public MetaBattleUserDAO() {
	}
	
	public override void Decode(BSONValue obj) {
		id = (string)obj["id"];
		name = (string)obj["name"];
		level = (int)obj["level"];
		rank = (int)obj["rank"];
		
		// Loot stays unassigned when the key is absent.
		if (!obj["loot"].isNone) {
			loot = new LootDAO();
			loot.Decode(obj["loot"]);
		}

	}
}
