/*
 * Reads one row linking a main_building_ref to a type_ref with an amount. StaticFileDAO collects
 * these rows into buildingMainDeps.
 */
using Kernys.Bson;

public class StaticBuildingMainDependencyDAO : BaseDAO
{
	public int _id;
	public int main_building_ref;
	public int type_ref;
	public int amount;
	
	public StaticBuildingMainDependencyDAO ()
	{	
	}
	
	
	/// <summary>
	/// All four keys are read unconditionally with int casts.
	/// </summary>
	public override void Decode(BSONValue obj) {
		_id = (int)obj["_id"];
		main_building_ref = (int)obj["main_building_ref"];
		type_ref = (int)obj["type_ref"];
		amount = (int)obj["amount"];
	}
}
