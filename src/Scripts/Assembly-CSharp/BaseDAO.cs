/*
 * Abstract base for every decoder here. Subclasses must implement Decode.
 */
using Kernys.Bson;

public abstract class BaseDAO {
	
	public BaseDAO() {
	}

	/// <summary>
	/// Returns null unless overridden. None of the DAOs shown override it, so their Encode yields
	/// null.
	/// </summary>
	public virtual BSONValue Encode() {
		return null;
	}
	
	public abstract void Decode(BSONValue obj);
}
