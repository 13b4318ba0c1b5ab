/*
 * Decodes the whole static data document into ten typed collections. Each top-level array is
 * walked in turn, and every element is passed to a new DAO of the matching type. The constructor
 * allocates every collection and Decode only appends, so the instance is meant to be decoded once.
 * Nested records decode further: campaigns into MetaBattleUserDAO and LootDAO, and achievements
 * into StaticAchievementConditionDAO.
 */
using System.Collections.ObjectModel;
using Kernys.Bson;

public sealed class StaticFileDAO : BaseDAO {

	public Collection<StaticBuildingDAO> buildings;
	public Collection<KeyValueDAO> values;
	public Collection<StringKeyValueDAO> stringValues;
	public Collection<StaticBuildingMainDependencyDAO> buildingMainDeps;
	public Collection<StaticUnitDAO> units;
	public Collection<StaticCrystalDAO> crystals;
	public Collection<StaticAchievementDAO> achievements;
	public Collection<StaticLootDAO> loots;
	public Collection<StaticCampaignDAO> campaigns;
	public Collection<StaticTrafoDAO> trafos;
	
	/// <summary>
	/// Every collection exists from construction, so callers never see null lists even before
	/// Decode. A second Decode would add a second copy of every entry.
	/// </summary>
	public StaticFileDAO() {
		buildings = new Collection<StaticBuildingDAO>();
		buildingMainDeps = new Collection<StaticBuildingMainDependencyDAO>();
		units = new Collection<StaticUnitDAO>();
		values = new Collection<KeyValueDAO>();
		stringValues = new Collection<StringKeyValueDAO>();
		crystals = new Collection<StaticCrystalDAO>();
		achievements = new Collection<StaticAchievementDAO>();
		loots = new Collection<StaticLootDAO>();
		campaigns = new Collection<StaticCampaignDAO>();
		trafos = new Collection<StaticTrafoDAO>();
	}
	
	public override void Decode(BSONValue obj) {
		// None of the ten arrays has an isNone check, so each key is read as an array without
		// first testing whether it is present.
		BSONArray buildingsArr = (BSONArray)obj["buildings"];
		for (int i = 0; i < buildingsArr.Count; i++) {
			StaticBuildingDAO dao = new StaticBuildingDAO();
			dao.Decode(buildingsArr[i]);
			buildings.Add(dao);
		}
		
		// Wire key buildingMainDeps matches the field name. Each row becomes a
		// StaticBuildingMainDependencyDAO.
		BSONArray dependenciesArr = (BSONArray)obj["buildingMainDeps"];
		for (int i = 0; i < dependenciesArr.Count; i++) {
			StaticBuildingMainDependencyDAO dao = new StaticBuildingMainDependencyDAO();
			dao.Decode(dependenciesArr[i]);
			buildingMainDeps.Add(dao);
		}
		
		BSONArray unitsArr = (BSONArray)obj["units"];
		for (int i = 0; i < unitsArr.Count; i++) {
			StaticUnitDAO dao = new StaticUnitDAO();
			dao.Decode(unitsArr[i]);
			units.Add(dao);
		}
		
		BSONArray crystalArr = (BSONArray)obj["crystals"];
		for (int i = 0; i < crystalArr.Count; i++) {
			StaticCrystalDAO dao = new StaticCrystalDAO();
			dao.Decode(crystalArr[i]);
			crystals.Add(dao);
		}
		
		// Numeric settings (KeyValueDAO) and string settings (StringKeyValueDAO) arrive in two
		// separate arrays and are kept in two lists.
		BSONArray valuesArr = (BSONArray)obj["values"];
		for (int i = 0; i < valuesArr.Count; i++) {
			KeyValueDAO dao = new KeyValueDAO();
			dao.Decode(valuesArr[i]);
			values.Add(dao);
		}
		
		BSONArray stringValuesArr = (BSONArray)obj["stringValues"];
		for (int i = 0; i < stringValuesArr.Count; i++) {
			StringKeyValueDAO dao = new StringKeyValueDAO();
			dao.Decode(stringValuesArr[i]);
			stringValues.Add(dao);
		}
		
		BSONArray achievementsArr = (BSONArray)obj["achievements"];
		for (int i = 0; i < achievementsArr.Count; i++) {
			StaticAchievementDAO dao = new StaticAchievementDAO();
			dao.Decode(achievementsArr[i]);
			achievements.Add(dao);
		}
		
		BSONArray lootArr = (BSONArray)obj["loots"];
		for (int i = 0; i < lootArr.Count; i++) {
			StaticLootDAO dao = new StaticLootDAO();
			dao.Decode(lootArr[i]);
			loots.Add(dao);
		}
		
		// Each campaign decodes its own opponents list, so this loop also builds MetaBattleUserDAO
		// and LootDAO objects.
		BSONArray campaignArr = (BSONArray)obj["campaigns"];
		for (int i = 0; i < campaignArr.Count; i++) {
			StaticCampaignDAO dao = new StaticCampaignDAO();
			dao.Decode(campaignArr[i]);
			campaigns.Add(dao);
		}
		
		// Trafos is read last. Each collection keeps its source array's order.
		BSONArray trafoArr = (BSONArray)obj["trafos"];
		for (int i = 0; i < trafoArr.Count; i++) {
			StaticTrafoDAO dao = new StaticTrafoDAO();
			dao.Decode(trafoArr[i]);
			trafos.Add(dao);
		}
	}
}
