/*
 * Builds the BSON request that assigns a unit to a building slot. The constructor stores the three
 * ids, and Encode writes them under keys of the same names, next to meta and id.
 */
using Kernys.Bson;

public class ServerCmdUnitSet : BaseServerCmd
{
	public int unitId;
	public int buildingId;
	public int slotId;
	
	public ServerCmdUnitSet (int unitId, int buildingId, int slotId)
	{
		this.unitId = unitId;
		this.buildingId = buildingId;
		this.slotId = slotId;
	}
	
	public override BSONObject Encode ()
	{
		BSONObject res = new BSONObject();

		// GetType().Name is the runtime class name, so renaming this class changes the meta string
		// that is sent.
		res["meta"] = this.GetType().Name;
		res["id"] = (long)this.id;
		res["unitId"] = this.unitId;
		res["buildingId"] = this.buildingId;
		res["slotId"] = this.slotId;

		return res;
	}
}
