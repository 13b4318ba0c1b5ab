/*
 * Decodes the full player state from one BSON document. Scalar profile fields are read
 * unconditionally. Several fields are read only when present, through either isNone or ContainsKey
 * checks. Each list is filled element by element through the matching DAO: BuildingDAO, UnitDAO,
 * CrystalDAO, CrystalStackDAO and AchievementStatusDAO. A list key that is missing leaves its
 * collection unassigned, while an empty array gives an empty collection.
 */
using System;
using System.Collections.ObjectModel;
using Kernys.Bson;

public sealed class UserDAO : BaseDAO {

	public string _id;
	
	public long userId;
	
	public int pid;
	
	public Collection<string> device_ids;
	
	public string name;
	public int level;
	public int xp;
	
	public int powerCore;
	
	public int rank;

	public int salt;
	
	public bool isRegistered;

	public int campaignChapter;
	public int campaignChapterOpponent;

	public long serverTime;

	public string language;
	
	public DateTime trafo_end;

	public Collection<BuildingDAO> buildings;
	public Collection<UnitDAO> units;
	public Collection<CrystalDAO> assignedCrystals;
	public Collection<CrystalStackDAO> stackedCrystals;
	
	public Collection<AchievementStatusDAO> achievements;
	
	public int crystal_mining_pos;
	public int crystal_mining_quality_size;
	
	public UserDAO() {
	}

	public override void Decode(BSONValue obj) {

		_id = (string)obj["_id"];
		pid = (int)obj["pid"];
		userId = (long)obj["userId"];
		
		// The field is passed by ref so GeneralHelper writes the DateTime into it. Without the
		// key, trafo_end keeps its prior value, which is default(DateTime) on a fresh instance.
		if (!obj["trafo_end"].isNone){
			GeneralHelper.DateTimeFromJavaTimestamp(ref trafo_end, (long)obj["trafo_end"].int64Value);
			
		}
		
		if(!obj["device_ids"].isNone) {
			device_ids = new Collection<string>();
			BSONArray arr = (BSONArray)obj["device_ids"];
			for (int i = 0; i < arr.Count; i++) {
				// Each array element is cast straight to string, with no nested DAO.
				device_ids.Add((string)arr[i]);
			} 
			
		}
		
		name = (string)obj["name"];
		level = (int)obj["level"];
		xp = (int)obj["xp"];
		powerCore = (int)obj["powerCore"];
		rank = (int)obj["rank"];
		salt = (int)obj["salt"];
		// Read through the boolValue accessor, unlike the int and long casts around it.
		isRegistered = obj["isRegistered"].boolValue;
		campaignChapter = (int)obj["campaignChapter"];
		campaignChapterOpponent = (int)obj["campaignChapterOpponent"];
		serverTime = (long)obj["serverTime"];
		language = (string)obj["language"];
		
		// These two use ContainsKey rather than isNone. When the key is missing, the field keeps
		// its prior value, which is 0 on a fresh instance.
		if (obj.ContainsKey("crystal_mining_pos" ) )
			crystal_mining_pos = (int)obj["crystal_mining_pos"];
		
		if (obj.ContainsKey("crystal_mining_quality_size" ) )
			crystal_mining_quality_size = (int)obj["crystal_mining_quality_size"];		
		
		// optional fields
		if (!obj["buildings"].isNone) {
			// Each Decode call replaces the collection with a new one, so decoding again on the
			// same instance does not accumulate entries.
			buildings = new Collection<BuildingDAO>();
			BSONArray arr = (BSONArray)obj["buildings"];
			for (int i = 0; i < arr.Count; i++) {
				BuildingDAO dao = new BuildingDAO();
				dao.Decode(arr[i]);
				buildings.Add(dao);
			}
			
		}
		if (!obj["units"].isNone) {
			units = new Collection<UnitDAO>();
			BSONArray arr = (BSONArray)obj["units"];
			for (int i = 0; i < arr.Count; i++) {
				UnitDAO dao = new UnitDAO();
				dao.Decode(arr[i]);
				units.Add(dao);
			}
		}
		
		if (!obj["assignedCrystals"].isNone) {
			assignedCrystals = new Collection<CrystalDAO>();
			BSONArray arr = (BSONArray)obj["assignedCrystals"];
			for (int i = 0; i < arr.Count; i++) {
				CrystalDAO dao = new CrystalDAO();
				dao.Decode(arr[i]);
				assignedCrystals.Add(dao);
			}
		}
		
		if (!obj["stackedCrystals"].isNone) {
			stackedCrystals = new Collection<CrystalStackDAO>();
			BSONArray arr = (BSONArray)obj["stackedCrystals"];
			for (int i = 0; i < arr.Count; i++) {
				CrystalStackDAO dao = new CrystalStackDAO();
				dao.Decode(arr[i]);
				stackedCrystals.Add(dao);
			}
		}
		
		// Entries are decoded by AchievementStatusDAO, in the source array's order.
		if (!obj["achievements"].isNone) {
			achievements = new Collection<AchievementStatusDAO>();
			BSONArray arr = (BSONArray)obj["achievements"];
			for (int i = 0; i < arr.Count; i++) {
				AchievementStatusDAO dao = new AchievementStatusDAO();
				dao.Decode(arr[i]);
				achievements.Add(dao);
			}
		}
	}
}
