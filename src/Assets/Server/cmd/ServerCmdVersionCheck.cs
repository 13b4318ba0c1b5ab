/*
 * Sends two parallel string lists, file names and hashes, as separate BSON arrays alongside the
 * command id and the class name as meta.
 */
using System.Collections.ObjectModel;
using Kernys.Bson;

public sealed class ServerCmdVersionCheck : BaseServerCmd {
	
	public Collection<string> fileNames;
	public Collection<string> hashes;
	
	public ServerCmdVersionCheck(Collection<string> fileNames, Collection<string> hashes) {
		this.fileNames = fileNames;
		this.hashes = hashes;
	}
	
	public override BSONObject Encode() {
		BSONObject res = new BSONObject();
		
		res["id"] = (long)this.id;
		res["meta"] = this.GetType().Name;
		
		// Encode reads both collections' Count, so neither may be null. Each array keeps its
		// collection's order, and the two are built independently of each other.
		BSONArray fileNamesArray = new BSONArray();
		for (int i = 0; i < fileNames.Count; i++) {
			fileNamesArray.Add(fileNames[i]);
		}
		res["fileNames"] = fileNamesArray;
		
		BSONArray hashesArray = new BSONArray();
		for (int i = 0; i < hashes.Count; i++) {
			hashesArray.Add(hashes[i]);
		}
		res["hashes"] = hashesArray;
		
		return res;
	}
}
