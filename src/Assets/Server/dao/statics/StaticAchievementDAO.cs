/*
 * Decodes one static achievement definition. It holds name and description references, a daily
 * flag, an optional condition decoded by StaticAchievementConditionDAO, a default value, three
 * star values with three matching loot references, and a type string.
 */
using Kernys.Bson;

public sealed class StaticAchievementDAO : BaseDAO {
	
	public int _id;
	public int name_ref;
	public int desc_ref;
	public bool daily;
	public StaticAchievementConditionDAO condition;
	
	public int default_value;
	
	public int star_value_1;
	public int star_value_2;
	public int star_value_3;

	public int star_1_loot_ref;
	public int star_2_loot_ref;
	public int star_3_loot_ref;
	
	public string type;
	
	public StaticAchievementDAO() {
	}
	
	public override void Decode(BSONValue obj) {
		_id = (int)obj["_id"];
		name_ref = (int)obj["name_ref"];
		desc_ref = (int)obj["desc_ref"];
		// The daily flag is read with boolValue, and every other scalar uses a cast.
		daily = obj["daily"].boolValue;
		
		// Only condition is optional. All other keys are read without a presence check.
		if (!obj["condition"].isNone) {
			condition = new StaticAchievementConditionDAO();
			condition.Decode(obj["condition"]);
		}
		
		default_value = (int)obj["default_value"];
		star_value_1 = (int)obj["star_value_1"];
		star_value_2 = (int)obj["star_value_2"];
		star_value_3 = (int)obj["star_value_3"];
		// Star loot refs 1 to 3 pair by number with star_value_1 to star_value_3.
		star_1_loot_ref = (int)obj["star_1_loot_ref"];
		star_2_loot_ref = (int)obj["star_2_loot_ref"];
		star_3_loot_ref = (int)obj["star_3_loot_ref"];
		
		type = (string)obj["type"];
	}
}
