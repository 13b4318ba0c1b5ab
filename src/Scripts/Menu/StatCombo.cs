/*
 * Builds a vertical list of stat rows for a building, a unit or a unit template, each row a
 * StatPrefab taken from a cache and parented under this object. The static create methods
 * instantiate the prefab, parent it and call Setup or SetupFromTemplate, which pick the building,
 * unit or shop layout. Each layout places rows downward from the local origin, then setStatPrefabs
 * collects the child rows so UpdateCrystalBuffs can give each row the crystal buff value for its
 * property. In upgrade mode each row also gets the next-level template's value, or 0 when no next
 * level is passed.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatCombo : MonoBehaviour
{
	/// <summary>
	/// Values for the type argument of create: TypeUpgrade turns on the level-up header and the
	/// next-level lookups, and TypeInfo adds the resource fill row for buildings.
	/// </summary>
	public const int TypeInfo = 0;
	public const int TypeUpgrade = 1;
	public const int TypeCrystalSlot = 2;
	public Transform ParentPosition;
	public tk2dTextMesh baseTex;
	public tk2dTextMesh buffTex;
	public tk2dTextMesh levelupTex;
	
	/// <summary>
	/// Set only in Setup; the shop path leaves it at its default of 0, which equals TypeInfo.
	/// </summary>
	private int type;//0 = info, 1 = upgrade
	/// <summary>
	/// Building and unit are the targets read by UpdateCrystalBuffs, which uses building whenever
	/// unit is null.
	/// </summary>
	private Building building;
	private Unit unit;
	/// <summary>
	/// Each row sits this far below the previous one; with 0.2 the rows land at y 0, -0.2, -0.4 and
	/// so on.
	/// </summary>
	public float statSpacing = 0.2f; //the spacing between the lines in Y.
	/// <summary>
	/// Rebuilt from the current child rows by setStatPrefabs; UpdateCrystalBuffs walks this list
	/// rather than the children.
	/// </summary>
	private List<StatPrefab> statPrefabs = new List<StatPrefab>();

	/// <summary>
	/// Fills the three column headers from StringDB entries, uppercased.
	/// </summary>
	void Awake()
	{
			baseTex.text = StringDB.Get(133).ToUpper();
			buffTex.text= StringDB.Get(134).ToUpper();
			levelupTex.text = StringDB.Get(135).ToUpper();

	}
	/// <summary>
	/// Hitpoints and Shield rows are always added; capacity, production, damage, fire rate and
	/// range rows only when the current template's value is above 0, and the slot row only for
	/// hangars and space carriers. A null nextLevelBuilding leaves every new amount at 0.
	/// </summary>
	private void setupBuildingStats(Building building,  BuildingTemplate nextLevelBuilding)
	{
		Vector3 statPos = Vector3.zero;
		StatPrefab statPrefab;
		float newAmount = 0;
			//Hitpoints
			statPrefab = StatPrefab.getFromCache();
			statPrefab.transform.parent = transform;
			statPrefab.transform.localPosition = statPos;
			newAmount = 0;
			if(nextLevelBuilding!=null)
				newAmount = nextLevelBuilding.HullStrength;
			statPrefab.gameObject.SetActive(true);
			statPrefab.Setup (Properties.Hitpoints,building.Template.HullStrength,newAmount);
			
			statPos.y -=statSpacing;
			
			//Shield Chargel
			statPrefab = StatPrefab.getFromCache();
			statPrefab.transform.parent = transform;
			statPrefab.transform.localPosition = statPos;
			statPrefab.gameObject.SetActive(true);
			newAmount = 0;
			if(nextLevelBuilding!=null)
				newAmount = nextLevelBuilding.ShieldEnergy;
			statPrefab.Setup (Properties.Shield,building.Template.ShieldEnergy,newAmount);
			statPos.y -=statSpacing;
				
			// A capacity of 0 hides both the capacity row and the fill row beneath it.
			if(building.Template.Capacity > 0)
			{
				//Resource Capacity
				statPrefab = StatPrefab.getFromCache();
				statPrefab.transform.parent = transform;
				statPrefab.transform.localPosition = statPos;
				statPrefab.gameObject.SetActive(true);
				newAmount = 0;
				if(nextLevelBuilding!=null)
					newAmount = nextLevelBuilding.Capacity;
				statPrefab.Setup (Properties.ResourceCapacity,building.Template.Capacity,newAmount);
				statPos.y -=statSpacing;
				// The fill row shows the building's current ResourceAmount and gets no next-level
				// value, so it is added only in info mode.
				if(type==TypeInfo)
				{
					//Resource Fill
					statPrefab = StatPrefab.getFromCache();
					statPrefab.transform.parent = transform;
					statPrefab.transform.localPosition = statPos;
					statPrefab.gameObject.SetActive(true);
					statPrefab.Setup (Properties.ResourceFill,building.ResourceAmount);
					statPos.y -=statSpacing;
				}
			}
			
			if(building.Template.ProductionRate >0)
			{
				//Resource rate
				statPrefab = StatPrefab.getFromCache();
				statPrefab.transform.parent = transform;
				statPrefab.transform.localPosition = statPos;
				statPrefab.gameObject.SetActive(true);
				newAmount = 0;
				if(nextLevelBuilding!=null)
					newAmount = nextLevelBuilding.ProductionRate;
				statPrefab.Setup (Properties.ResourceRate,building.Template.ProductionRate,newAmount);
				statPos.y -=statSpacing;	
			}
			
			if(building.Template.DamageAmount >0)
			{
				//Damage
				statPrefab = StatPrefab.getFromCache();
				statPrefab.transform.parent = transform;
				statPrefab.transform.localPosition = statPos;
				statPrefab.gameObject.SetActive(true);
				newAmount = 0;
				if(nextLevelBuilding!=null)
					newAmount = nextLevelBuilding.DamageAmount;
				
				// For a hacking tower the row is set up as TimeHack, then property is overwritten
				// with Damage, so UpdateCrystalBuffs reads the damage buff for it.
				if(building.Template.TypeID == BuildingTypes.HackingTower)
				{
					statPrefab.Setup (Properties.TimeHack,building.Template.DamageAmount,newAmount);
					statPrefab.property = Properties.Damage;
					
				}else if (building.Template.TypeID == BuildingTypes.TransformerID){
					statPrefab.Setup (Properties.ProductionRateBuff,building.Template.DamageAmount,newAmount,@" %");
					statPrefab.property = Properties.ResourceRate; // the crystal buff read for it: production, a monitored property
					
				}else{
					statPrefab.Setup (Properties.Damage,building.Template.DamageAmount,newAmount);
				}
				statPos.y -=statSpacing;	
			}
			
			if(building.Template.AttackRate >0)
			{
				//FireRate
				statPrefab = StatPrefab.getFromCache();
				statPrefab.transform.parent = transform;
				statPrefab.transform.localPosition = statPos;
				statPrefab.gameObject.SetActive(true);
				newAmount = 0;
				if(nextLevelBuilding!=null)
					newAmount = nextLevelBuilding.AttackRate;
				statPrefab.Setup (Properties.FireRate,building.Template.AttackRate,newAmount);
				statPos.y -=statSpacing;	
			}
			
			if(building.Template.Range >0)
			{
				//Range
				statPrefab = StatPrefab.getFromCache();
				statPrefab.transform.parent = transform;
				statPrefab.transform.localPosition = statPos;
				statPrefab.gameObject.SetActive(true);
				newAmount = 0;
				if(nextLevelBuilding!=null)
					newAmount = nextLevelBuilding.Range;
				statPrefab.Setup (Properties.Range,building.Template.Range,newAmount);
				statPos.y -=statSpacing;	
			}
			// Slots of the current and next level; shown only for these two building types,
			// whatever their values.
			if(building.Template.TypeID == BuildingTypes.Hangar || building.Template.TypeID == BuildingTypes.SpaceCarrier)
			{
				//if this is a spaceCarrier or an Hangar display the unlocked slots
				statPrefab = StatPrefab.getFromCache();
				statPrefab.transform.parent = transform;
				statPrefab.transform.localPosition = statPos;
				statPrefab.gameObject.SetActive(true);
				newAmount = 0;
				if(nextLevelBuilding!=null)
					newAmount = nextLevelBuilding.Slots;
				statPrefab.Setup (Properties.UnitSlots,building.Template.Slots,newAmount);
				statPos.y -=statSpacing;	
			}
			// Must run before UpdateCrystalBuffs, which only reaches rows already in statPrefabs.
			setStatPrefabs();
			UpdateCrystalBuffs();
	}
	
	/// <summary>
	/// Same row pattern as the building layout: Hitpoints and Shield always, damage, fire rate and
	/// range only when above 0, and Special above 0 shown as crit chance with a " %" suffix.
	/// </summary>
	private void setupUnitStats(Unit unit,  UnitTemplate nextLevelUnit)
	{
		Vector3 statPos = Vector3.zero;
		StatPrefab statPrefab;
		float newAmount = 0;
			//Hitpoints
			statPrefab = StatPrefab.getFromCache();
			statPrefab.transform.parent = transform;
			statPrefab.transform.localPosition = statPos;
			newAmount=0;
			if(nextLevelUnit!=null)
				newAmount = nextLevelUnit.HullStrength;
			statPrefab.gameObject.SetActive(true);
			statPrefab.Setup (Properties.Hitpoints,unit.Template.HullStrength,newAmount);
			
			statPos.y -=statSpacing;
			
			
			//Shield Chargel
			statPrefab = StatPrefab.getFromCache();
			statPrefab.transform.parent = transform;
			statPrefab.transform.localPosition = statPos;
			statPrefab.gameObject.SetActive(true);
			newAmount = 0;
			if(nextLevelUnit!=null)
				newAmount = nextLevelUnit.ShieldEnergy;
			statPrefab.Setup (Properties.Shield,unit.Template.ShieldEnergy,newAmount);
			statPos.y -=statSpacing;
			
			if(unit.Template.DamageAmount >0)
			{
				//Damage
				statPrefab = StatPrefab.getFromCache();
				statPrefab.transform.parent = transform;
				statPrefab.transform.localPosition = statPos;
				statPrefab.gameObject.SetActive(true);
				newAmount = 0;
				if(nextLevelUnit!=null)
					newAmount = nextLevelUnit.DamageAmount;
				statPrefab.Setup (Properties.Damage,unit.Template.DamageAmount,newAmount);
				statPos.y -=statSpacing;
			}
			
			if(unit.Template.AttackRate >0)
			{
				//FireRate
				statPrefab = StatPrefab.getFromCache();
				statPrefab.transform.parent = transform;
				statPrefab.transform.localPosition = statPos;
				statPrefab.gameObject.SetActive(true);
				newAmount = 0;
				if(nextLevelUnit!=null)
					newAmount = nextLevelUnit.AttackRate;
				statPrefab.Setup (Properties.FireRate,unit.Template.AttackRate,newAmount);
				statPos.y -=statSpacing;	
			}
			
			if(unit.Template.Range >0)
			{
				//Range
				statPrefab = StatPrefab.getFromCache();
				statPrefab.transform.parent = transform;
				statPrefab.transform.localPosition = statPos;
				statPrefab.gameObject.SetActive(true);
				newAmount = 0;
				if(nextLevelUnit!=null)
					newAmount = nextLevelUnit.Range;
				statPrefab.Setup (Properties.Range,unit.Template.Range,newAmount);
				statPos.y -=statSpacing;	
			}
			if(unit.Template.Special >0)
			{
				//CritChance
				statPrefab = StatPrefab.getFromCache();
				statPrefab.transform.parent = transform;
				statPrefab.transform.localPosition = statPos;
				statPrefab.gameObject.SetActive(true);
				newAmount = 0;
				if(nextLevelUnit!=null)
					newAmount = nextLevelUnit.Special;
				statPrefab.Setup (Properties.CritChance,unit.Template.Special,newAmount," %");
				statPos.y -=statSpacing;	
			}
			setStatPrefabs();
			UpdateCrystalBuffs();
	}	

	/// <summary>
	/// Shop layout for a template with no instance: newAmount stays 0 for every row, only
	/// hitpoints, shield, damage and fire rate are shown, and no crystal buffs are read since there
	/// is no building or unit.
	/// </summary>
	private void setupUnitShopStats(UnitTemplate unitT)
	{
		Vector3 statPos = Vector3.zero;
		StatPrefab statPrefab;
		float newAmount = 0;
			//Hitpoints
			statPrefab = StatPrefab.getFromCache();
			statPrefab.transform.parent = transform;
			statPrefab.transform.localPosition = statPos;
			statPrefab.gameObject.SetActive(true);
			statPrefab.Setup (Properties.Hitpoints,unitT.HullStrength,newAmount);
			
			statPos.y -=statSpacing;
			
			
			//Shield Chargel
			statPrefab = StatPrefab.getFromCache();
			statPrefab.transform.parent = transform;
			statPrefab.transform.localPosition = statPos;
			statPrefab.gameObject.SetActive(true);
			statPrefab.Setup (Properties.Shield,unitT.ShieldEnergy,newAmount);
			statPos.y -=statSpacing;
			
			if(unitT.DamageAmount >0)
			{
				//Damage
				statPrefab = StatPrefab.getFromCache();
				statPrefab.transform.parent = transform;
				statPrefab.transform.localPosition = statPos;
				statPrefab.gameObject.SetActive(true);
				statPrefab.Setup (Properties.Damage,unitT.DamageAmount,newAmount);
				statPos.y-=statSpacing;
			}
			
			if(unitT.AttackRate >0)
			{
				//FireRate
				statPrefab = StatPrefab.getFromCache();
				statPrefab.transform.parent = transform;
				statPrefab.transform.localPosition = statPos;
				statPrefab.gameObject.SetActive(true);
				statPrefab.Setup (Properties.FireRate,unitT.AttackRate,newAmount);
				statPos.y-=statSpacing;	
			}
			setStatPrefabs();
	}
	
	/// <summary>
	/// Iterating a Transform yields only its direct children; children without a StatPrefab are
	/// skipped, and the list is cleared first so earlier rows are not counted twice.
	/// </summary>
	void setStatPrefabs()
	{
		statPrefabs.Clear();
		foreach(Transform trans in transform)
		{
			StatPrefab statPre = trans.GetComponent<StatPrefab>();
			if(statPre!=null)
			{
				statPrefabs.Add(statPre);
			}
		}
	}
	
	/// <summary>
	/// Recalculates crystal buffs on the target, then passes each row the buff value for its
	/// property.
	/// </summary>
	public void UpdateCrystalBuffs()
	{
		Debug.Log("+++ UpdateCrystalBuildingBuffs "+statPrefabs.Count);
		if(statPrefabs!=null)
		{
			List<Crystal> crystalsInSlots = new List<Crystal>();
			if(unit==null)
			{
				// Called before the rows read GetCrystalBuffValue, so they get the freshly
				// calculated values.
				building.CalculateCrystalBuffs();
				GameState.FindSlottedPlayerBuildingCrystals(building.ID,crystalsInSlots);
				foreach(StatPrefab statPrefab in statPrefabs)
				{
					statPrefab.UpdateCrystalBuff(building.GetCrystalBuffValue(statPrefab.property));	
				}
			}else{
				unit.CalculateCrystalBuffs();
				GameState.FindSlottedPlayerUnitCrystals(unit.DAO.id,crystalsInSlots);
				foreach(StatPrefab statPrefab in statPrefabs)
				{
					statPrefab.UpdateCrystalBuff(unit.GetCrystalBuffValue(statPrefab.property));	
				}
			}
		}
	}
	
	/// <summary>
	/// Stores the targets and type, shows the level-up header only in upgrade mode and builds the
	/// building and unit layouts independently, each with its next-level template fetched only when
	/// type is TypeUpgrade.
	/// </summary>
	private void Setup(Transform parentPosition,Building building, Unit unit,int type)
	{
		this.building = building;
		this.unit = unit;
		this.type = type;
		transform.parent = parentPosition;
		transform.localPosition = Vector3.zero;
		levelupTex.gameObject.SetActive(type == TypeUpgrade);
		if(building !=null)
		{
			BuildingTemplate nextLevelBuilding = null;
			if(type ==  TypeUpgrade)
			{
				//calculate next Level
				nextLevelBuilding = TemplateDB.GetNextLevelBuildingTemplate(building.Template);	
					
			}
			setupBuildingStats(building,nextLevelBuilding);
		}
		if(unit!=null)
		{
			UnitTemplate nextLevelUnit = null;
			if(type == TypeUpgrade)
			{
				nextLevelUnit = TemplateDB.GetNextLevelUnitTemplate(unit.Template);	
			}
			setupUnitStats(unit,nextLevelUnit);
		}
		
	}
	
	/// <summary>
	/// Clears the crystal buff text on every direct child row, used for shop stats where no
	/// crystals apply.
	/// </summary>
	public void setConstructMode()
	{
		foreach(Transform trans in transform)
		{
			StatPrefab statPre = trans.GetComponent<StatPrefab>();
			if(statPre!=null)
			{
				statPre.CrystalBuff.text = string.Empty;
			}
		}
		
	}
	private void SetupFromTemplate(Transform parentPosition, UnitTemplate unitT)
	{
		transform.parent = parentPosition;
		transform.localPosition = Vector3.zero;
		setupUnitShopStats(unitT);
	}
	/// <summary>
	/// Instantiates the StatCombo prefab from the active PrefabLibrary, builds its rows through
	/// Setup and activates it before returning it.
	/// </summary>
	public static StatCombo create(Transform parentPosition,Building building, Unit unit, int type)
	{
		StatCombo newFab = (StatCombo)Instantiate(PrefabLibrary.ActiveInstance.StatCombo);
		newFab.transform.parent = parentPosition;
		newFab.transform.localPosition = Vector3.zero;
		newFab.Setup(parentPosition,building,unit,type);
		newFab.gameObject.SetActive(true);
		return newFab;
	}
	/// <summary>
	/// Builds shop rows from a unit template, then blanks their crystal buff texts.
	/// </summary>
	public static StatCombo createFromTemplate(Transform parentPosition, UnitTemplate unitTempl)
	{
		StatCombo newFab = (StatCombo)Instantiate(PrefabLibrary.ActiveInstance.StatCombo);
		newFab.transform.parent = parentPosition;
		newFab.transform.localPosition = Vector3.zero;
		newFab.SetupFromTemplate(parentPosition,unitTempl);
		newFab.gameObject.SetActive(true);
		// Runs after SetupFromTemplate because it only touches rows that already exist as
		// children.
		newFab.setConstructMode();
		return newFab;
	}
	void OnEnable()
	{

	}
	void OnDisable()
	{

	}
}
