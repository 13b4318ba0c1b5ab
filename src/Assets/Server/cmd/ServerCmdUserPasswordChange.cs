/*
 * Encodes a password change as a BSON object holding the id, the class name as meta, and the
 * password string.
 */
using Kernys.Bson;

public class ServerCmdUserPasswordChange : BaseServerCmd
{
	public string password;

	/// <summary>
	/// With this constructor, password stays null unless the field is set before Encode is called.
	/// </summary>
	public ServerCmdUserPasswordChange ()
	{
		
	}

	public ServerCmdUserPasswordChange (string pass)
	{
		password = pass;
	}

	public override BSONObject Encode ()
	{	
		BSONObject res = new BSONObject();
		
		res["id"] = (long)this.id;
		res["meta"] = this.GetType().Name;
		res["password"] = this.password;
		
		return res;
	}
}
