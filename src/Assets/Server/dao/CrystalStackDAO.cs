/*
 * Pairs a crystal_ref with an amount. It is used inside CrystalLootDAO and for
 * UserDAO.stackedCrystals.
 */
using Kernys.Bson;

public sealed class CrystalStackDAO : BaseDAO {

	public int crystal_ref;
	public int amount;

	public CrystalStackDAO() {
	}

	public override void Decode(BSONValue obj) {
		crystal_ref = (int)obj["crystal_ref"];
		amount = (int)obj["amount"];
	}
}
