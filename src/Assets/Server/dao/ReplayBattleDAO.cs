/*
 * Holds one stored replay record as public fields and fills them in Decode, which reads each field
 * from the BSON key of the same name.
 */
using Kernys.Bson;

public sealed class ReplayBattleDAO : BaseDAO {
	
	public string _id;
	public string attacker_id;
	public string attacker_name;
	public int attacker_level;
	public int attacker_rank;
	public string defender_id;
	public string defender_name;
	public int defender_level;
	public int defender_rank;
	
	public int seed;
	
	public string winner_ref;
	public string loser_ref;
	public int battle_start;
	public int battle_end;
	public int announce_status;

	/// <summary>
	/// Every field stays null or zero until Decode runs.
	/// </summary>
	public ReplayBattleDAO() {
	}
	
	/// <summary>
	/// Overrides the BaseDAO hook by casting the value under each of fifteen keys to its field's
	/// type; only the document's keys are used.
	/// </summary>
	public override void Decode(BSONValue obj) {
		_id = (string)obj["_id"];
		attacker_id = (string)obj["attacker_id"];
		attacker_name = (string)obj["attacker_name"];
		attacker_level = (int)obj["attacker_level"];
		attacker_rank = (int)obj["attacker_rank"];
		defender_id = (string)obj["defender_id"];
		defender_name = (string)obj["defender_name"];
		defender_level = (int)obj["defender_level"];
		defender_rank = (int)obj["defender_rank"];
		seed = (int)obj["seed"];
		winner_ref = (string)obj["winner_ref"];
		loser_ref = (string)obj["loser_ref"];
		battle_start = (int)obj["battle_start"];
		battle_end = (int)obj["battle_end"];
		announce_status = (int)obj["announce_status"];
	}
}
