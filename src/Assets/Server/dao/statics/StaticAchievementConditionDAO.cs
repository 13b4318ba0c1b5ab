/*
 * Reads an achievement condition's id and categoryId. StaticAchievementDAO decodes its condition
 * field through it.
 */
using Kernys.Bson;

public sealed class StaticAchievementConditionDAO : BaseDAO {
	public int id;
	
	public int categoryId;
	
	public StaticAchievementConditionDAO() {
	}
	
	/// <summary>
	/// Both keys are read unconditionally with int casts.
	/// </summary>
	public override void Decode(BSONValue obj) {
		id = (int)obj["id"];
		
		categoryId = (int)obj["categoryId"];
	}
}
