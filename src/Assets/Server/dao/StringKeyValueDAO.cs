/*
 * Holds a string setting as a string key and value. StaticFileDAO fills its stringValues list from
 * these.
 */
using Kernys.Bson;

public sealed class StringKeyValueDAO : BaseDAO {
	
	public string key;
	public string value;
	
	public StringKeyValueDAO() {
	}
	
	/// <summary>
	/// Both keys are read with the stringValue accessor.
	/// </summary>
	public override void Decode(BSONValue obj) {
		key = obj["key"].stringValue;
		value = obj["value"].stringValue;
	}
}
