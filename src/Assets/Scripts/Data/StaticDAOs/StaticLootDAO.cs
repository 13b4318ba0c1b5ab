/*
 * Holds a static loot entry decoded from BSON: its _id plus optional credit and crystal loot, each
 * decoded into its own DAO.
 */
using Kernys.Bson;

public sealed class StaticLootDAO : BaseDAO {

  public int _id;
  public CreditDAO creditLoot;
  public CrystalLootDAO crystalLoot;
  
  public StaticLootDAO()
    : base() {
  }
  
  public override void Decode(BSONValue obj) {
    _id = (int)obj["_id"];
    // When a key is none, its field stays null on a fresh object, so readers must check both loot
    // fields before use.
    if(!obj["creditLoot"].isNone) {
      creditLoot = new CreditDAO();
      creditLoot.Decode(obj["creditLoot"]);
    }
    if(!obj["crystalLoot"].isNone) {
      crystalLoot = new CrystalLootDAO();
      crystalLoot.Decode(obj["crystalLoot"]);
    }
  }

}
