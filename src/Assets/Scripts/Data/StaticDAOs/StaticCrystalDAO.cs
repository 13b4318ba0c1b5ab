/*
 * Holds a static crystal definition. Decode casts the BSON _id, meta, color and level values
 * straight into the public fields.
 */
using Kernys.Bson;

public sealed class StaticCrystalDAO : BaseDAO {

  public int _id;
  public string meta;
  public int color;
  public int level;
  
  public StaticCrystalDAO()
    : base() {
  }
  
  public override void Decode(BSONValue obj) {
    _id = (int)obj["_id"];
    meta = (string)obj["meta"];
    color = (int)obj["color"];
    level = (int)obj["level"];
  }

}
