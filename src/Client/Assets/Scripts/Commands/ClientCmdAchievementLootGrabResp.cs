/*
 * Decodes the server's reply to an achievement loot grab: the shared id, meta and errorCode
 * header, then an optional achievement status, an optional list of buildings, optional crystal
 * loot and a power core count that is read without an isNone check.
 */
using System.Collections.ObjectModel;
using Kernys.Bson;

public sealed class ClientCmdAchievementLootGrabResp : BaseClientCmd
{
    public AchievementStatusDAO status = null;
    public Collection<BuildingDAO> buildings;
    public CrystalLootDAO crystalLoot = null;
    public int powerCore;

    public override void Decode(BSONObject obj)
    {
        this.id = obj["id"].int32Value;
        this.meta = obj["meta"].stringValue;
        this.errorCode = (int)obj["errorCode"];

        if (!obj["status"].isNone)
        {
            this.status = new AchievementStatusDAO();
            this.status.Decode(obj["status"]);
        }

        // An absent buildings entry leaves the list null, while an empty array yields an empty
        // collection, so callers can tell the two cases apart.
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

        if (!obj["crystalLoot"].isNone)
        {
            this.crystalLoot = new CrystalLootDAO();
            this.crystalLoot.Decode(obj["crystalLoot"]);
        }

        this.powerCore = (int)obj["powerCore"];
    }
}
