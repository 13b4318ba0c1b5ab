/*
 * Decodes the battle end reply: header fields, the battle reference string, optional loot and an
 * optional list of buildings.
 */
using System.Collections.ObjectModel;
using Kernys.Bson;

public sealed class ClientCmdBattleEndResp : BaseClientCmd
{
    public string battleRef;
    public LootDAO loot;
    public Collection<BuildingDAO> buildings;

    public override void Decode(BSONObject obj)
    {
        this.id = obj["id"].int32Value;
        this.meta = obj["meta"].stringValue;
        this.errorCode = (int)obj["errorCode"];

        // battleRef is read without an isNone check, unlike loot and buildings.
        this.battleRef = (string)obj["battleRef"];

        if (!obj["loot"].isNone)
        {
            this.loot = new LootDAO();
            this.loot.Decode(obj["loot"]);
        }

        // Each array element is decoded into its own BuildingDAO in server order, and a missing
        // entry leaves buildings null.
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
