/*
 * Holds one player's persisted data and the buildings, units, crystals, achievements and
 * per-building inventories built from it. Initialize must run first: it creates the collections,
 * clears them and then turns the DAO into objects with EvaluateDAO. SetUpBase then marks the
 * special buildings, starts global buffs, lays out the base and fills the inventories. Global
 * buffs are per-property value and timer pairs. UpdateGlobalBuffs counts them down, and
 * GetBuffValue adds them to a building's crystal bonus. The CopyFrom overloads overwrite identity
 * fields and sometimes building and crystal data for battle opponents.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public sealed class User
{
	public int    CampaignChapter;
	public int    CampaignChapterOpponent;
	
	public UserDAO					DAO { get; private set; }
	public BaseLayout				BaseLayout { get; private set; }
	public List<Building>			Buildings { get; private set; }
	public List<Unit>				Units { get; private set; }
	public List<Crystal>			Crystals { get; private set; }
	public List<Achievement>		Achievements { get; private set; }
	public Dictionary<int, BuildingUnitInventory>		UnitInventories { get; private set; }
	public Dictionary<int, BuildingCrystalInventory>	CrystalInventories { get; private set; }

	public Building					MainReactor { get; private set; }
	public Building					SpaceCarrier { get; private set; }
	
	/// <summary>
	/// Parallel arrays indexed by Properties: remaining seconds and bonus value for each
	/// building-wide buff.
	/// </summary>
	private uint[] globalBuffTimers = new uint[(int)Properties.LastMonitoredPropertyID];
	private float[] globalBuffValues = new float[(int)Properties.LastMonitoredPropertyID];
	
	public void ClearGlobalBuildingBuffs()
	{
		Array.Clear(globalBuffTimers, 0, globalBuffTimers.Length);
		Array.Clear(globalBuffValues, 0, globalBuffValues.Length);
	}
	
	/// <summary>
	/// Total bonus for one property, as the building's own crystal buff plus the user-wide buff.
	/// </summary>
	public float GetBuffValue(Building building, Properties property)
	{
		return building.GetCrystalBuffValue(property) + globalBuffValues[(int)property];
	}
	
	/// <summary>
	/// timePassed is in the same seconds that StartGlobalBuffs stores. A timer above timePassed is
	/// reduced, for example 10 minus 4 leaves 6. Otherwise both timer and value are zeroed, for
	/// example a timer of 3 with 4 passed, which also avoids unsigned underflow. Entries with zero
	/// value and zero timer are skipped.
	/// </summary>
	public void UpdateGlobalBuffs(uint timePassed)
	{
		for (int ix = 0, ixEnd = (int)Properties.LastMonitoredPropertyID; ix < ixEnd; ix++)
		{
			uint time = globalBuffTimers[ix];
			if (globalBuffValues[ix] > 0 || time > 0)
			{
				if (time > timePassed)
				{
					time -= timePassed;
					globalBuffTimers[ix] = time;
				}
				else
				{
					globalBuffTimers[ix] = 0;
					globalBuffValues[ix] = 0;
					Debug.Log("Global building buff " + (Properties)ix + " has depleted.");
				}
			}
		}
	}
	
	/// <summary>
	/// Only transformer buildings start a buff, on ResourceRate. The duration is the seconds until
	/// DAO.trafo_end, clamped at 0 if that time has passed. The value is the template's
	/// DamageAmount as a fraction, so 25 becomes 0.25.
	/// </summary>
	public void StartGlobalBuffs(Building building)
	{
		if (building.Template.TypeID == BuildingTypes.TransformerID)
		{
			int ix = (int)Properties.ResourceRate;
			uint time = (uint)Math.Max(0.0, (DAO.trafo_end - DateTime.UtcNow).TotalSeconds);
			globalBuffTimers[ix] = time;
			globalBuffValues[ix] = (float)building.Template.DamageAmount * 0.01f;
			Debug.Log("Started global building buff +" + globalBuffValues[ix] + " " + (Properties)ix + " with " + time + " seconds remaining.");
		}
	}

	public void StopGlobalBuffs(Building building)
	{
		if (building.Template.TypeID == BuildingTypes.TransformerID)
		{
			int ix = (int)Properties.ResourceRate;
			globalBuffTimers[ix] = 0;
			globalBuffValues[ix] = 0;
			Debug.Log("Stopped global building buff " + (Properties)ix + ".");
		}
	}
	
	public uint GetRemainingGlobalBuffSeconds(Properties property)
	{
		return globalBuffTimers[(int)property];
	}
	
	public float GetGlobalBuffValue(Properties property)
	{
		return globalBuffValues[(int)property];
	}

	/// <summary>
	/// A null argument gives a fresh, empty UserDAO. The collections are created only on the first
	/// call; later calls reuse and clear them, so references held elsewhere stay valid.
	/// </summary>
	public void	Initialize(UserDAO userDAO = null)
	{
		if (userDAO == null)
			userDAO = new UserDAO();
			
		if (Buildings == null || Units == null)
		{
			Buildings			= new List<Building>(1);
			Units				= new List<Unit>();
			Crystals			= new List<Crystal>();
			UnitInventories		= new Dictionary<int, BuildingUnitInventory>();
			CrystalInventories	= new Dictionary<int, BuildingCrystalInventory>();
			Achievements			= new List<Achievement>();
		}
	
		Clear();
		DAO = userDAO;
		EvaluateDAO();
	}
	
	/// <summary>
	/// Needs the collections that Initialize creates; calling it before Initialize throws on the
	/// null lists.
	/// </summary>
	public void Clear()
	{
		Buildings.Clear();
		Units.Clear();
		UnitInventories.Clear();
		Crystals.Clear();
		CrystalInventories.Clear();
		Achievements.Clear();
		ClearGlobalBuildingBuffs();
	}
	
	/// <summary>
	/// Appends to the current lists and never clears them, so callers that want a fresh set clear
	/// first, as Initialize does. Crystals are built before buildings and units.
	/// </summary>
	private void	EvaluateDAO()
	{
		if (DAO.assignedCrystals != null)
		{
			Crystal						crystal;
			
			foreach (CrystalDAO crystalDAO in DAO.assignedCrystals)
			{
				crystal = Crystal.Create(TemplateDB.GetCrystalTemplateByID(crystalDAO.crystal_ref));
				crystal.SetData(crystalDAO);
				Crystals.Add(crystal);
			}
		}
		if (DAO.stackedCrystals != null)
		{
			Crystal						crystal;
			CrystalTemplate				template;
			
			// A stack becomes one Crystal per unit of amount, each given the same stack DAO; an
			// amount of 0 adds none.
			foreach (CrystalStackDAO crystalStackDAO in DAO.stackedCrystals)
			{
				template = TemplateDB.GetCrystalTemplateByID(crystalStackDAO.crystal_ref);
				for (int ix = 0; ix < crystalStackDAO.amount; ix++)
				{
					crystal = Crystal.Create(template);
					crystal.SetData(crystalStackDAO);
					Crystals.Add(crystal);
				}
			}
		}
		if (DAO.buildings != null)
		{
			Building					building;
			
			foreach (BuildingDAO buildingDAO in DAO.buildings)
			{
				building = Building.Create(TemplateDB.GetBuildingTemplateByID(buildingDAO.building_ref));
				building.SetData(buildingDAO);
				Buildings.Add(building);
			}
		}
		// Unit.SetData reads the crystals via GameState, so the crystals created above exist
		// before the units compute their buffs.
		if (DAO.units != null)
		{
			Unit						unit;
			
			foreach (UnitDAO unitDAO in DAO.units)
			{
				unit = Unit.Create(TemplateDB.GetUnitTemplateByID(unitDAO.unit_ref));
				unit.SetData(unitDAO);
				Units.Add(unit);
			}
		}
		if (DAO.achievements != null)
		{
			Achievement					achievement;

			foreach (AchievementStatusDAO achievementDAO in DAO.achievements)
			{
				achievement = new Achievement();
				achievement.SetData(achievementDAO);
				Achievements.Add(achievement);
			}
		}
		CampaignChapter = DAO.campaignChapter;
		CampaignChapterOpponent = DAO.campaignChapterOpponent;
	}
	
	/// <summary>
	/// Order matters here. Special buildings and global buffs are set before the layout sees the
	/// buildings. Unit.SetupInventories only fills unit inventories already present in
	/// UnitInventories, so it runs after Building.SetupInventories. Timers are set up only for
	/// GameState.Player.
	/// </summary>
	public void		SetUpBase(BaseLayout baseLayout)
	{
		this.BaseLayout = baseLayout;
		foreach (Building b in Buildings)
		{
			SetSpecialBuilding(b);
			StartGlobalBuffs(b);
		}
		baseLayout.Initialize(Buildings);
		
		Building.SetupInventories(this);
		Unit.SetupInventories(this);
		Crystal.SetupInventories(this);
		if (this == GameState.Player)
			Building.SetupTimers(this);
	}
	
	/// <summary>
	/// Registers MainReactor or SpaceCarrier but, unlike SetUpBase, starts no global buff.
	/// </summary>
	public Building	CreateBuilding(BuildingTemplate buildingTemplate)
	{
		Building building = Building.Create(buildingTemplate);
		Buildings.Add(building);
		SetSpecialBuilding(building);
		return building;
	}
	
	public List<Building> GetBuildingsByTypeID(int buildingTypeID)
	{
		List<Building> buildingList = new List<Building>();
		foreach (Building building in Buildings)
		{
			if (building.Template.TypeID == buildingTypeID)
			{
				buildingList.Add(building);
			}
		}
		return buildingList;
	}
	
	public int CountBuildingsWithTypeID(int buildingTypeID)
	{
		int count = 0;
		foreach (Building building in Buildings)
		{
			if (building.Template.TypeID == buildingTypeID)
			{
				count++;
			}
		}
		return count;
	}
	
	public Building GetFirstBuildingByTypeID(int buildingTypeID)
	{
		foreach (Building building in Buildings)
		{
				if (building.Template.TypeID == buildingTypeID)
				{
					return building;
				}
		}
		return null;
	}
	
	public Building	FindBuilding(int buildingID)
	{
		foreach (Building b in Buildings)
		{
			if (b.ID == buildingID)
			{
				return b;
			}
		}
		return null;
	}
	
	public Building	FindFirstBuildingOfType(int typeID)
	{
		foreach (Building b in Buildings)
		{
			if (b.Template.TypeID == typeID)
			{
				return b;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Strict less-than keeps the first building found among equal levels; returns null when no
	/// building has that type.
	/// </summary>
	public Building	FindLowestBuildingOfType(int typeID)
	{
		Building building = null;
		int levelProbe = int.MaxValue;
		foreach (Building b in Buildings)
		{
			if (b.Template.TypeID == typeID && b.Template.Level < levelProbe)
			{
				building = b;
				levelProbe = b.Template.Level;
			}
		}
		return building;
	}

	public Unit	CreateUnit(UnitTemplate unitTemplate)
	{
		Unit unit = Unit.Create(unitTemplate);
		Units.Add(unit);
		return unit;
	}
	
	/// <summary>
	/// The view is destroyed even if the unit is not in Units; a missing unit is otherwise ignored.
	/// </summary>
	public void DestroyUnit(Unit unit)
	{
		if (unit.View != null)
		{
			GameObject.Destroy(unit.View);
		}
		
		int ix = Units.IndexOf(unit);
		if (ix < 0)
		{
			return;
		}
		Units.RemoveAt(ix);
	}
	
	public Unit	FindUnit(int unitID)
	{
		foreach (Unit u in Units)
		{
			if (u.Item.ID == unitID)
			{
				return u;
			}
		}
		return null;
	}
	
	public Unit	FindFirstUnitOfType(int unitTypeID)
	{
		foreach (Unit u in Units)
		{
			if (u.Template.TypeID == unitTypeID)
			{
				return u;
			}
		}
		return null;
	}

	public Crystal	CreateCrystal(CrystalTemplate crystalTemplate)
	{
		Crystal crystal = Crystal.Create(crystalTemplate);
		Crystals.Add(crystal);
		return crystal;
	}
	
	/// <summary>
	/// An unknown crystal only logs a warning; the list is left as it was.
	/// </summary>
	public void	RemoveCrystal(Crystal crystal)
	{
		int index = Crystals.IndexOf(crystal);
		if (index >= 0)
		{
			Crystals.RemoveAt(index);
		}
		else
		{
			Debug.LogWarning("Trying to remove the unincluded crystal " + crystal.GetInstanceName() + "! Ignoring. (Sam T.)");
		}
	}
	
	public Crystal	FindCrystal(int crystalID)
	{
		foreach (Crystal c in Crystals)
		{
			if (c.Item.ID == crystalID)
			{
				return c;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Clears fillThis first, then keeps only attached crystals whose DAO references this building.
	/// </summary>
	public void	FindSlottedBuildingCrystals(int buildingId, List<Crystal> fillThis)
	{
		fillThis.Clear();
		foreach (Crystal c in Crystals)
		{
			if (c.Status == CrystalStatus.Attached && c.CrystalDAO.building_ref == buildingId)
			{
				fillThis.Add(c);
			}
		}
	}
	
	public void	FindSlottedUnitCrystals(int unitId, List<Crystal> fillThis)
	{
		fillThis.Clear();
		foreach (Crystal c in Crystals)
		{
			if (c.Status == CrystalStatus.Attached && c.CrystalDAO.unit_ref == unitId)
			{
				fillThis.Add(c);
			}
		}
	}

	/// <summary>
	/// Reuses the inventory already stored under the building ID, creating it only if absent.
	/// Either way RefreshInventorySetup runs, so calling this again refreshes the existing
	/// inventory.
	/// </summary>
	public BuildingUnitInventory CreateBuildingUnitInventory(Building building)
	{
		BuildingUnitInventory inventory = FetchBuildingUnitInventory(building.ID);
		
		if (inventory == null)
		{
			inventory = new BuildingUnitInventory(building);
			UnitInventories.Add(building.ID, inventory);
		}
		
		inventory.RefreshInventorySetup();
		
		return inventory;
	}
	
	public BuildingUnitInventory FetchBuildingUnitInventory(int buildingID)
	{
		if (!UnitInventories.ContainsKey(buildingID))
			return null;
		
		return UnitInventories[buildingID];
	}
	
	/// <summary>
	/// Same reuse by building ID as for unit inventories, with GrowHeigthFor(null) called on new
	/// and existing inventories alike.
	/// </summary>
	public BuildingCrystalInventory CreateBuildingCrystalInventory(Building building)
	{
		BuildingCrystalInventory inventory = FetchBuildingCrystalInventory(building.ID);
		
		if (inventory == null)
		{
			inventory = new BuildingCrystalInventory(building);
			CrystalInventories.Add(building.ID, inventory);
		}
		
		inventory.GrowHeigthFor(null);
		
		return inventory;
	}
	
	public BuildingCrystalInventory FetchBuildingCrystalInventory(int buildingID)
	{
		if (!CrystalInventories.ContainsKey(buildingID))
			return null;
		
		return CrystalInventories[buildingID];
	}
	
	/// <summary>
	/// Each crystal is worth 2^(level-1): level 1 counts 1, level 3 counts 4. An empty list gives
	/// 0.
	/// </summary>
	public int CalculateCrystalValue()
	{
		int crystalValue = 0;
		foreach (Crystal crystal in Crystals)
			crystalValue += Mathf.FloorToInt(Mathf.Pow(2f, crystal.Template.Level - 1));
		return crystalValue;
	}
	
	/// <summary>
	/// Level is floor(sqrt(value / CrystalsToLevelScale)) + 1, so a value of 0 gives level 1.
	/// </summary>
	public int CalculateLevel()
	{
		int crystalValue = CalculateCrystalValue();
		int level = Mathf.FloorToInt(Mathf.Sqrt(crystalValue / GameConfiguration.CrystalsToLevelScale)) + 1;
		return level;
	}
	
	/// <summary>
	/// Progress is measured from the current level's threshold; the next threshold is the target.
	/// The value minus the current threshold is the progress.
	/// </summary>
	public void CalculateLevelProgress(out int currentLevelCrystalValue, out int nextLevelCrystalValue, out int progressCrystalValue)
	{
		int level = CalculateLevel();
		int crystalValue = CalculateCrystalValue();
		
		currentLevelCrystalValue = CalculateCrystalValueForLevel(level);
		nextLevelCrystalValue = CalculateCrystalValueForLevel(level + 1);
		progressCrystalValue = crystalValue - currentLevelCrystalValue;
	}
	
	/// <summary>
	/// Copies only the identity fields, and the object lists are not rebuilt.
	/// </summary>
	public void CopyFrom(MetaBattleUserDAO metaBattleUserDAO)
	{
		DAO._id = metaBattleUserDAO.id;
		DAO.name = metaBattleUserDAO.name;
		DAO.level = metaBattleUserDAO.level;
		DAO.rank = metaBattleUserDAO.rank;
	}
	
	/// <summary>
	/// Replaces buildings and assigned crystals, then evaluates again. EvaluateDAO appends without
	/// clearing, so existing lists keep their entries unless cleared beforehand.
	/// </summary>
	public void CopyFrom(BattleUserDAO battleUserDAO)
	{
		DAO._id = battleUserDAO.id;
		DAO.name = battleUserDAO.name;
		DAO.level = battleUserDAO.level;
		DAO.rank = battleUserDAO.rank;
		DAO.buildings = battleUserDAO.buildings;
		DAO.assignedCrystals = battleUserDAO.crystals;
		
		EvaluateDAO();
	}
	
	/// <summary>
	/// Fills the user as a battle's defender from the battle record and the given buildings, then
	/// appends the resulting objects through EvaluateDAO.
	/// </summary>
	public void CopyFrom(BattleDAO battleDAO, System.Collections.ObjectModel.Collection<BuildingDAO> buildings)
	{
		DAO._id = battleDAO.defender_id;
		DAO.name = battleDAO.defender_name;
		DAO.level = battleDAO.defender_level;
		DAO.rank = battleDAO.defender_rank;
		DAO.buildings = buildings;
		
		EvaluateDAO();
	}
	
	/// <summary>
	/// Initialize gives an empty DAO, which is then set to a blank ID, level 1 and rank 0.
	/// </summary>
	public static User CreateEmptyUser(string name = "")
	{
		User user = new User();
		user.Initialize();
		user.DAO._id = string.Empty;
		user.DAO.name = name;
		user.DAO.level = 1;
		user.DAO.rank = 0;
		
		return user;
	}
	
	/// <summary>
	/// Threshold is ceil((level-1)^2 * CrystalsToLevelScale); level 1 needs 0, and level 3 needs 4
	/// times the scale, rounded up.
	/// </summary>
	public static int CalculateCrystalValueForLevel(int userLevel)
	{
		int level = userLevel - 1;
		level *= level;
		level = Mathf.CeilToInt(level * GameConfiguration.CrystalsToLevelScale);
		return level;
	}
	
	/// <summary>
	/// If several buildings share a special type, the last one passed in is kept.
	/// </summary>
	private void SetSpecialBuilding(Building building)
	{
		BuildingTemplate template = building.Template;
		if (template.TypeID == BuildingTypes.MainReactor)
		{
			MainReactor = building;
		}
		else if (template.TypeID == BuildingTypes.SpaceCarrier)
		{
			SpaceCarrier = building;
		}
	}
	
	private void ResetSpecialBuilding(Building building)
	{
		BuildingTemplate template = building.Template;
		if (template.TypeID == BuildingTypes.MainReactor)
		{
			MainReactor = null;
			StopGlobalBuffs(building);
		}
		else if (template.TypeID == BuildingTypes.SpaceCarrier)
		{
			SpaceCarrier = null;
		}
	}
}
