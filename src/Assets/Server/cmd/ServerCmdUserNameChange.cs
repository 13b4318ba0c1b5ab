/*
 * Encodes a username change as a BSON object holding the id, the class name as meta, and the new
 * username.
 */
using Kernys.Bson;

public class ServerCmdUserNameChange : BaseServerCmd {
	public string username;
	
	/// <summary>
	/// Leaves username null until it is assigned, and Encode writes whatever the field holds at
	/// call time.
	/// </summary>
	public ServerCmdUserNameChange() {
	
	}
	
	public ServerCmdUserNameChange( string username ) {
		this.username = username;
	}
	
	public override BSONObject Encode() {
		BSONObject res = new BSONObject();
		
		res["id"] = (long)this.id;
		res["meta"] = this.GetType().Name;
		res["username"] = this.username;
		
		return res;
	}
}
