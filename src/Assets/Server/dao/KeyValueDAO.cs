/*
 * Holds one numeric setting as a string key and a double value. StaticFileDAO fills its values
 * list from these.
 */
using Kernys.Bson;

public sealed class KeyValueDAO : BaseDAO {

	public string key;
	public double value;

	public KeyValueDAO() {
	}
	
	public override void Decode(BSONValue obj) {
		// Uses the stringValue and doubleValue accessors rather than the casts the other DAOs use.
		key = obj["key"].stringValue;
		value = obj["value"].doubleValue;
	}
}
