/*
 * Maps a numeric id to a localized string, reading both values from a BSON value in Decode.
 */
using Kernys.Bson;

public sealed class StaticLocalizationDAO : BaseDAO {

  public int id;
  public string value;
  
  public StaticLocalizationDAO()
    : base() {
  }
  
  public override void Decode(BSONValue obj) {
    id = (int)obj["id"];
    value = (string)obj["value"];
  }

}
