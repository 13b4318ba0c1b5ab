/*
 * Holds one leaderboard row. Here _id is a string, whereas the static DAOs decode _id as an int.
 */
using Kernys.Bson;

public sealed class LeaderboardItemDAO : BaseDAO {
	
	public string _id;
	public string name;
	public int rank;
	public int level;
	
	public LeaderboardItemDAO() {
	}
	
	/// <summary>
	/// All four keys are read unconditionally.
	/// </summary>
	public override void Decode(BSONValue obj) {
		_id = (string)obj["_id"];
		name = (string)obj["name"];
		rank = (int)obj["rank"];
		level = (int)obj["level"];
	}
}
