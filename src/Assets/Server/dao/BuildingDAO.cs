/*
 * Copies six integer fields of one placed building from BSON. BattleUserDAO and UserDAO both
 * decode their building lists through it.
 */
using Kernys.Bson;

public sealed class BuildingDAO : BaseDAO {
	
	public int id;
	public int building_ref;
	public int build_status;
	public int pos;
	public int fill_level;
	public int production_start;

	public BuildingDAO() {
	}
	
	/// <summary>
	/// Each key is read with an int cast and no presence check.
	/// </summary>
	public override void Decode(BSONValue obj) {
		id = (int)obj["id"];
		building_ref = (int)obj["building_ref"];
		build_status = (int)obj["build_status"];
		pos = (int)obj["pos"];
		fill_level = (int)obj["fill_level"];
		production_start = (int)obj["production_start"];
	}
}
