/*
 * Holds one crystal record with its references, status and slot position. BattleUserDAO and
 * UserDAO (assignedCrystals) decode their lists into it.
 */
using Kernys.Bson;

public sealed class CrystalDAO : BaseDAO {
	
	public int id;
	public int crystal_ref;
	public int unit_ref;
	public int building_ref;
	public int status;
	public int slot_pos;

	public CrystalDAO() {
	}
	
	/// <summary>
	/// Fields are read one per key, with int casts and no presence check.
	/// </summary>
	public override void Decode(BSONValue obj) {
		id = (int)obj["id"];
		crystal_ref = (int)obj["crystal_ref"];
		unit_ref = (int)obj["unit_ref"];
		building_ref = (int)obj["building_ref"];
		status = (int)obj["status"];
		slot_pos = (int)obj["slot_pos"];
	}
}
