/*
 * Encodes a request naming another user by id, tagged with the class name as meta and with the
 * command id as a long.
 */
using Kernys.Bson;

public sealed class ServerCmdUserVisit : BaseServerCmd {
	
	public string userId;
	
	public ServerCmdUserVisit(string userId) {
		this.userId = userId;
	}
	
	public override BSONObject Encode() {
		BSONObject res = new BSONObject();
		
		res["meta"] = this.GetType().Name;
		res["id"] = (long)this.id;
		res["userId"] = this.userId;
		
		return res;
	}
}
