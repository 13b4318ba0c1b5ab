/*
 * Wraps a unit's inventory item, template, persisted data and battle state. A unit is built with
 * Create, which supplies the template, then given its data through SetData. SetData sizes the
 * inventory item from the template's slot count and then recomputes the crystal buffs.
 * CalculateCrystalBuffs sums bonuses from attached crystals into a per-property array and then
 * re-initializes the battle state from the unit. SetupInventories distributes a user's units into
 * the unit inventories of the buildings they belong to.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class Unit
{
	public InventoryItem    Item;
	public GameObject       View;

	/// <summary>
	/// Leaves Item, BattleState and Template null; Create fills them, and SetData and
	/// CalculateCrystalBuffs rely on that.
	/// </summary>
	public Unit()
	{
	}
	
	public BattleState      BattleState { get; private set; }
	public UnitDAO          DAO { get; private set; }
	public UnitTemplate     Template { get; private set; }
	
	/// <summary>
	/// Per-type height; any type not listed falls through to 20, which is also the Bat value.
	/// </summary>
	public float            AttackHeight
	{
		get
		{
			if (Template.TypeID == UnitTypes.Bat)
			{
				return 20f;
			}
			if (Template.TypeID == UnitTypes.Harpy)
			{
				return 50f;
			}
			if (Template.TypeID == UnitTypes.Hummer)
			{
				return 30f;
			}
			if (Template.TypeID == UnitTypes.Behemoth)
			{
				return 40f;
			}
			if (Template.TypeID == UnitTypes.DungBeetle)
			{
				return 30f;
			}
			if (Template.TypeID == UnitTypes.Lemur)
			{
				return 5f;
			}
			if (Template.TypeID == UnitTypes.Hornet)
			{
				return 25f;
			}
			if (Template.TypeID == UnitTypes.Gremlin)
			{
				return 0f;
			}
			return 20f;
		}
	}
	
	/// <summary>
	/// One accumulated bonus per monitored property, indexed by the Properties value cast to int.
	/// </summary>
	private float[]         CrystalBuffValues = new float[(int)Properties.LastMonitoredPropertyID];

	/// <summary>
	/// Copies exactly propertyValues.Length entries, so the caller's array must not be longer than
	/// the buff array, or Array.Copy throws.
	/// </summary>
	public void     WriteCrystalBuffValuesTo(float[] propertyValues)
	{
		System.Array.Copy(CrystalBuffValues, propertyValues, propertyValues.Length);
	}
	
	public void     ReadCrystalBuffValuesFrom(float[] propertyValues)
	{
		System.Array.Copy(propertyValues, CrystalBuffValues, propertyValues.Length);
	}
	
	public float    GetCrystalBuffValue(Properties property)
	{
		int ix = (int)property;
		return CrystalBuffValues[ix];
	}
	
	/// <summary>
	/// Template and Item must already be set, as Create does, because this reads Template.Slots and
	/// CalculateCrystalBuffs reads the template's crystal mods.
	/// </summary>
	public void     SetData(UnitDAO unitDAO)
	{
		DAO = unitDAO;
		Item.ID = unitDAO.id;
		Item.SlotIndex = unitDAO.slot_pos;
		SlotCountToDimensions(Template.Slots, out Item.Width, out Item.Height);
		CalculateCrystalBuffs();
	}
	
	/// <summary>
	/// Sets the template first because the one-argument overload depends on it.
	/// </summary>
	public void     SetData(UnitDAO unitDAO, UnitTemplate unitTemplate)
	{
		Template = unitTemplate;
		SetData(unitDAO);
	}
	
	/// <summary>
	/// For example, a template named "Bat" at level 2 on item 17 gives "Bat L2 (ID: 17)".
	/// </summary>
	public string   GetInstanceName()
	{
		return UnitTemplate.GetInstanceName(Template) + " (ID: " + Item.ID + ")";
	}
	
	/// <summary>
	/// Invalidate runs on the new item, and stays in effect until SetData assigns a real ID and
	/// slot.
	/// </summary>
	public static Unit      Create(UnitTemplate template)
	{
		Unit unit = new Unit();
		unit.Item = new InventoryItem();
		unit.BattleState = new BattleState();
		unit.Template = template;
		InventoryItem.Invalidate(ref unit.Item);
		return unit;
	}
	
	/// <summary>
	/// First groups units by the building they reference, then hands each group to that building's
	/// unit inventory. A building with no inventory in the user's dictionary gets a warning naming
	/// it, or its ID if the building is not found, and its units stay out of any inventory. Within
	/// a group, units keep their order in user.Units.
	/// </summary>
	public static void      SetupInventories(User user)
	{
		Dictionary<int, List<Unit>> unitDictionary = new Dictionary<int, List<Unit>>();
		int buildingID;
		foreach (Unit unit in user.Units)
		{
			buildingID = unit.DAO.building_ref;
			if (!unitDictionary.ContainsKey(buildingID))
			{
				List<Unit> unitList = new List<Unit>();
				unitDictionary.Add(buildingID, unitList);
				unitList.Add(unit);
			}
			else
			{
				unitDictionary[buildingID].Add(unit);
			}
		}
		BuildingUnitInventory inventory;
		List<Unit> unitListEntry;
		foreach (int buildingIDKey in unitDictionary.Keys)
		{
			inventory = user.FetchBuildingUnitInventory(buildingIDKey);
			if (inventory == null)
			{
				Debug.LogWarning("Failed to fetch the unit inventory for building " + (user.FindBuilding(buildingIDKey) != null ? user.FindBuilding(buildingIDKey).GetInstanceName() : "ID " + buildingIDKey) + " while setting the user data! Ignoring.");
				continue;
			}
			unitListEntry = unitDictionary[buildingIDKey];
			foreach (Unit unit in unitListEntry)
			{
				inventory.Include(unit);
			}
		}
	}
	
	/// <summary>
	/// Up to three slots make one row; more become two rows of half the count, using integer
	/// division. For example, 3 gives 3x1, 4 gives 2x2, 6 gives 3x2 and 5 gives 2x2.
	/// </summary>
	public static void      SlotCountToDimensions(int slotCount, out int width, out int height)
	{
		width = slotCount;
		height = 1;
		if (width > 3)
		{
			width = width / 2;
			height = 2;
		}
	}
	
	/// <summary>
	/// Recomputes from scratch, so earlier bonuses are cleared first. The slotted crystals are
	/// looked up by DAO.id, so DAO must be set.
	/// </summary>
	public void		CalculateCrystalBuffs()
	{
		System.Array.Clear(CrystalBuffValues, 0, CrystalBuffValues.Length);
		
		List<Crystal>	slottedCrystals = new List<Crystal>(3);
		GameState.FindSlottedPlayerUnitCrystals(DAO.id, slottedCrystals);
		// Even with no crystals, the battle state is re-initialized so that it sees the cleared
		// buffs.
		if (slottedCrystals.Count == 0)
		{
			BattleState.Initialize(this, false);
			return;
		}

		// A crystal adds only to the mod of its own color, and only if that mod has an effect. A
		// crystal whose color has no effect adds nothing. Several crystals mapping to the same
		// property add up in one slot.
		foreach (Crystal crystal in slottedCrystals)
		{
			if (Template.CrystalModRed.Effect != CrystalEffect.None && crystal.Template.Color == CrystalColor.Red)
			{
				int propertyIndex = (int)Template.CrystalModRed.GetEffectAsProperty();
				CrystalBuffValues[propertyIndex] += Template.CrystalModRed.ComputeEffectBonusOf(crystal);
			}
			else if (Template.CrystalModGreen.Effect != CrystalEffect.None && crystal.Template.Color == CrystalColor.Green)
			{
				int propertyIndex = (int)Template.CrystalModGreen.GetEffectAsProperty();
				CrystalBuffValues[propertyIndex] += Template.CrystalModGreen.ComputeEffectBonusOf(crystal);
			}
			else if (Template.CrystalModBlue.Effect != CrystalEffect.None && crystal.Template.Color == CrystalColor.Blue)
			{
				int propertyIndex = (int)Template.CrystalModBlue.GetEffectAsProperty();
				CrystalBuffValues[propertyIndex] += Template.CrystalModBlue.ComputeEffectBonusOf(crystal);
			}
		}
		
		// Runs after all bonuses are summed, so the battle state is built from the final values.
		BattleState.Initialize(this, false);
	}
}
