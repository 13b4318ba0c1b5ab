/*
 * Wraps an optional list of crystal stacks. LootDAO builds it for crystalLoot, and each stack
 * element is decoded by CrystalStackDAO.
 */
using System.Collections.ObjectModel;
using Kernys.Bson;

public sealed class CrystalLootDAO : BaseDAO {

	public Collection<CrystalStackDAO> crystalStacks;

	public CrystalLootDAO() {
	}
	
	public override void Decode(BSONValue obj) {

		// An absent crystalStacks key leaves the collection unassigned, which differs from an
		// empty array.
		if (!obj["crystalStacks"].isNone) {
			crystalStacks = new Collection<CrystalStackDAO>();
			BSONArray arr = (BSONArray)obj["crystalStacks"];
			for (int i = 0; i < arr.Count; i++) {
				CrystalStackDAO dao = new CrystalStackDAO();
				dao.Decode(arr[i]);
				crystalStacks.Add(dao);
			}
		}
	}
}
