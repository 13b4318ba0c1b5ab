/*
 * Decodes another player's battle-facing profile from a BSON document. Id, name, level and rank
 * are read unconditionally. Loot, buildings and crystals are decoded through their own DAOs only
 * when present.
 */
using System.Collections.ObjectModel;
using Kernys.Bson;

public sealed class BattleUserDAO : BaseDAO {

	public string id;
	public string name;
	public int level;
	public int rank;

	public LootDAO loot;

	public Collection<BuildingDAO> buildings;
	public Collection<CrystalDAO> crystals;

	public BattleUserDAO() {
	}
	
	public override void Decode(BSONValue obj) {
		id = (string)obj["id"];
		name = (string)obj["name"];
		level = (int)obj["level"];
		rank = (int)obj["rank"];
		
		// When a key is absent, its field stays unassigned (null on a fresh instance). When the
		// key holds an empty array, the field becomes an empty collection.
		if (!obj["loot"].isNone) {
			loot = new LootDAO();
			loot.Decode(obj["loot"]);
		}

		if (!obj["buildings"].isNone) {
			buildings = new Collection<BuildingDAO>();
			BSONArray arr = (BSONArray)obj["buildings"];
			// Each element is handed to a new BuildingDAO, so the collection keeps the source
			// array's order.
			for (int i = 0; i < arr.Count; i++) {
				BuildingDAO dao = new BuildingDAO();
				dao.Decode(arr[i]);
				buildings.Add(dao);
			}
		}
		
		if (!obj["crystals"].isNone) {
			crystals = new Collection<CrystalDAO>();
			BSONArray arr = (BSONArray)obj["crystals"];
			for (int i = 0; i < arr.Count; i++) {
				CrystalDAO dao = new CrystalDAO();
				dao.Decode(arr[i]);
				crystals.Add(dao);
			}
		}

	}
}
