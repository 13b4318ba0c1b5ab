/*
 * Decodes the unit purchase reply: header fields, then an optional unit, optional crystal loot and
 * an optional list of buildings, each decoded by its own DAO and left null when its entry reports
 * isNone.
 */
using System.Collections.ObjectModel;
using Kernys.Bson;

public class ClientCmdUnitBuyResp : BaseClientCmd
{
    public UnitDAO unit = null;
    public CrystalLootDAO crystalLoot = null;
    public Collection<BuildingDAO> buildings = null;

    public override void Decode(BSONObject obj)
    {
        this.id = obj["id"].int32Value;
        this.meta = obj["meta"].stringValue;
        this.errorCode = (int)obj["errorCode"];

        if (!obj["unit"].isNone)
        {
            this.unit = new UnitDAO();
            this.unit.Decode(obj["unit"]);
        }

        if (!obj["crystalLoot"].isNone)
        {
            this.crystalLoot = new CrystalLootDAO();
            this.crystalLoot.Decode(obj["crystalLoot"]);
        }

        // Elements are added in array order, and an empty array gives an empty, non-null
        // collection.
        if (!obj["buildings"].isNone)
        {
            this.buildings = new Collection<BuildingDAO>();
            BSONArray array = (BSONArray)obj["buildings"];
            for (int i = 0; i < array.Count; ++i)
            {
                BuildingDAO building = new BuildingDAO();
                building.Decode(array[i]);
                this.buildings.Add(building);
            }
        }
    }
}
