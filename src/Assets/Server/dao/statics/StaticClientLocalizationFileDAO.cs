/*
 * Collects localization entries from the clientLocalization array, decoding each entry through
 * StaticLocalizationDAO.
 */
using System.Collections.ObjectModel;
using Kernys.Bson;

public sealed class StaticClientLocalizationFileDAO : BaseDAO {
	
	public Collection<StaticLocalizationDAO> clientLocalization;
	
	/// <summary>
	/// The list is created here rather than in Decode.
	/// </summary>
	public StaticClientLocalizationFileDAO() {
		clientLocalization = new Collection<StaticLocalizationDAO>();
	}
	
	/// <summary>
	/// Decode appends to the list built by the constructor, so only one Decode per instance yields
	/// exactly one copy of each entry.
	/// </summary>
	public override void Decode(BSONValue obj) {
		BSONArray arr = (BSONArray)obj["clientLocalization"];
		for (int i = 0; i < arr.Count; i++) {
			StaticLocalizationDAO dao = new StaticLocalizationDAO();
			dao.Decode(arr[i]);
			clientLocalization.Add(dao);
		}
	}
}
