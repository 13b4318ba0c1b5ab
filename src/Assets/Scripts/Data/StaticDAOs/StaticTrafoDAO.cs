/*
 * Holds a static trafo definition whose Decode reads the _id, duration and cost integers from a
 * BSON value.
 */
using Kernys.Bson;

public sealed class StaticTrafoDAO : BaseDAO {

  public int _id;
  public int duration;
  public int cost;
  
  public StaticTrafoDAO()
    : base() {
  }
  
  public override void Decode(BSONValue obj) {
    _id = (int)obj["_id"];
    duration = (int)obj["duration"];
    cost = (int)obj["cost"];
  }

}
