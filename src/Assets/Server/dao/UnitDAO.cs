/*
 * Copies seven integer fields of one unit. UserDAO decodes its units list into these.
 */
using Kernys.Bson;

public sealed class UnitDAO : BaseDAO {
	
	public int id;
	public int unit_ref;
	public int building_ref;
	public int status;
	public int create_timer;
	public int slot_pos;
	public int hitpoints;

	public UnitDAO() {
	}
	
	public override void Decode(BSONValue obj) {
		// Read order does not matter, since each field is set from its own key independently.
		id = (int)obj["id"];
		building_ref = (int)obj["building_ref"];
		unit_ref = (int)obj["unit_ref"];
		status = (int)obj["status"];
		create_timer = (int)obj["create_timer"];
		slot_pos = (int)obj["slot_pos"];
		hitpoints = (int)obj["hitpoints"];
	}
}
