/*
 * Reads a payment option: integer basis, bonus and action, a string tier, and a double price.
 */
using Kernys.Bson;

public sealed class MobilePaymentSetupDAO : BaseDAO {
	
	public int basis;
	public int bonus;
	public string tier;
	public double price;
	public int action;
	
	
	public MobilePaymentSetupDAO() {
	}
	
	public override void Decode(BSONValue obj) {
		basis = (int)obj["basis"];
		bonus = (int)obj["bonus"];
		tier = (string)obj["tier"];
		// Price is read with a double cast, unlike the integer fields around it.
		price = (double)obj["price"];
		action = (int)obj["action"];
	}
}
