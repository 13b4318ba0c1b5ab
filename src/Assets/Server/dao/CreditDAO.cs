/*
 * Reads five integer resource amounts. LootDAO decodes its creditLoot through this class.
 */
using Kernys.Bson;

public sealed class CreditDAO : BaseDAO {

	public int iron;
	public int banana;
	public int oxygen;
	public int energy;
	public int powerCore;

	public CreditDAO() {
	}
	
	/// <summary>
	/// All five keys are read unconditionally with int casts.
	/// </summary>
	public override void Decode(BSONValue obj) {
		iron = (int)obj["iron"];
		banana = (int)obj["banana"];
		oxygen = (int)obj["oxygen"];
		energy = (int)obj["energy"];
		powerCore = (int)obj["powerCore"];
	}
}
