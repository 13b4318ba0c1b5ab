/*
 * Groups optional credit and crystal loot, decoding each through CreditDAO or CrystalLootDAO only
 * when its key is present.
 */
using Kernys.Bson;

public sealed class LootDAO : BaseDAO {

	public CreditDAO creditLoot;
	public CrystalLootDAO crystalLoot;

	public LootDAO() {
	}
	
	public override void Decode(BSONValue obj) {
		// Either part may stay unassigned, so callers must check both creditLoot and crystalLoot
		// for null.
		if (!obj["creditLoot"].isNone) {
			creditLoot = new CreditDAO();
			creditLoot.Decode(obj["creditLoot"]);
		}
		if (!obj["crystalLoot"].isNone) {
			crystalLoot = new CrystalLootDAO();
			crystalLoot.Decode(obj["crystalLoot"]);
		}
	}
}
