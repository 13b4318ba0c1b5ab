/*
 * Decodes the building upgrade reply: header fields, then three optional parts, the upgraded
 * building, crystal loot and a list of buildings, each left null when its entry reports isNone.
 */
using System.Collections.ObjectModel;
using Kernys.Bson;

public sealed class ClientCmdBuildingUpgradeResp : BaseClientCmd
{
    public BuildingDAO building;
    public CrystalLootDAO crystalLoot;
    public Collection<BuildingDAO> buildings;

    public override void Decode(BSONObject obj)
    {
        this.id = obj["id"].int32Value;
        this.meta = obj["meta"].stringValue;
        this.errorCode = (int)obj["errorCode"];

        if (!obj["building"].isNone)
        {
            this.building = new BuildingDAO();
            this.building.Decode(obj["building"]);
        }

        if (!obj["crystalLoot"].isNone)
        {
            this.crystalLoot = new CrystalLootDAO();
            this.crystalLoot.Decode(obj["crystalLoot"]);
        }

        // Inside the loop, building is a local that shadows the field, so this.building set above
        // is not touched by the loop.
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
