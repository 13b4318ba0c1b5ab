/*
 * Packs a unit id and a currency value into a BSON object tagged with the class name as meta and
 * with the command id converted to long.
 */
using Kernys.Bson;

public class ServerCmdUnitUpgrade : BaseServerCmd
{
	public int unitId;
	public int currency; 
	
	public ServerCmdUnitUpgrade (int unitId, int currency)
	{
		this.unitId = unitId;
		this.currency = currency;
	}
	
	public override BSONObject Encode ()
	{
		BSONObject res = new BSONObject();

		res["meta"] = this.GetType().Name;
		res["id"] = (long)this.id;
		res["unitId"] = this.unitId;
		res["currency"] = this.currency;

		return res;
	}
}
