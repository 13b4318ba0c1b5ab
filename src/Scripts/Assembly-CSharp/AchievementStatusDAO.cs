/*
 * Copies one player's progress on an achievement: the reference, the current value, a status, and
 * three per-star loot statuses. UserDAO builds its achievements list from these.
 */
using Kernys.Bson;

public class AchievementStatusDAO : BaseDAO {
	
	public int id;
	
	public int achievement_ref;
	public int current_value;
	public int status;
	public int status_loot_1;
	public int status_loot_2;
	public int status_loot_3;
	
	public AchievementStatusDAO() {
	}
	
	/// <summary>
	/// All seven keys are read unconditionally with int casts.
	/// </summary>
	public override void Decode(BSONValue obj) {
		id = (int)obj["id"];
		achievement_ref = (int)obj["achievement_ref"];
		current_value = (int)obj["current_value"];
		status = (int)obj["status"];
		status_loot_1 = (int)obj["status_loot_1"];
		status_loot_2 = (int)obj["status_loot_2"];
		status_loot_3 = (int)obj["status_loot_3"];
	}
}
