/*
 * Decodes the crystal combine reply: header fields, an optional crystal stack and an optional list
 * of buildings, each decoded by its own DAO.
 */
using System.Collections.ObjectModel;
using Kernys.Bson;

public sealed class ClientCmdCrystalCombineResp : BaseClientCmd
{
    public CrystalStackDAO crystalStack = null;
    public Collection<BuildingDAO> buildings = null;

    public override void Decode(BSONObject obj)
    {
        this.id = obj["id"].int32Value;
        this.meta = obj["meta"].stringValue;
        this.errorCode = (int)obj["errorCode"];

        if (!obj["crystalStack"].isNone)
        {
            this.crystalStack = new CrystalStackDAO();
            this.crystalStack.Decode(obj["crystalStack"]);
        }

        // A missing buildings entry keeps the initial null, while an empty array gives an empty
        // collection, and elements keep server order.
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
