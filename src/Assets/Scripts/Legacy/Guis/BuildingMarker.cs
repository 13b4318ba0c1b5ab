/*
 * Shows a stack of status icons over one building: upgrade, crystal collection, transformer state,
 * construction, buying units and resource collection. Each marker adds itself to a static registry
 * in Awake, which lets ShowAll and UpdateAll toggle or refresh every marker, and Kill removes it
 * again. UpdateStatus caches the next-level template and its costs whenever the building's
 * template changes. It then counts the visible icons to offset later ones along local y by
 * iconSpacing. When no icon is visible it hides the whole group and switches off the
 * Follow3dObject component.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Follow3dObject))]

public class BuildingMarker:MonoBehaviour {

    public tk2dTextMesh tex;
    public GameObject AllParent;
    public GameObject CollectSprites;

    public float iconSpacing = 0.2f;

    public tk2dSprite upgradeSprite;
    public tk2dSprite constructSprite;
    public tk2dSprite collectBanana;
    public tk2dSprite collectIron;
    public tk2dSprite collectOxy;
    public tk2dSprite collectCrystals;
    public tk2dSprite buyUnits;
    public tk2dSprite TrafoOn;
    public tk2dSprite TrafoOff;
    public Building building;
    private Vector3 iconBasePosition;
    
    /// <summary>
    /// Registry filled in Awake; ClearCache only swaps in an empty list and leaves existing marker
    /// objects alive.
    /// </summary>
    private static List<BuildingMarker> allMarkers = new List<BuildingMarker>();
    public static void ClearCache() {allMarkers=new List<BuildingMarker>();}
    /// <summary>
    /// Showing is refused outside home mode, while hiding always goes through.
    /// </summary>
    public static void ShowAll(bool value)
    {
        if (!GuiMain.ActiveInstance.HomeMode && value)
        {
            Debug.LogWarning("2000 LIGHTYEARS FROM HOME");
            return;
        }

        foreach (BuildingMarker m in allMarkers) {
            m.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Each marker is refreshed with the building stored in its own field; outside home mode
    /// nothing changes.
    /// </summary>
    public static void UpdateAll(bool justEnergy=false)
    {
        if(!GuiMain.ActiveInstance.HomeMode)
            return;

        foreach (BuildingMarker m in allMarkers) {
            m.UpdateStatus(m.building);
        }
    }

    public void Kill()
    {
        // Leaves the registry before destruction so later ShowAll or UpdateAll calls never reach a
        // destroyed object.
        allMarkers.Remove(this);
        Destroy(gameObject);
    }

    /// <summary>
    /// Counts level-1 building types the player can still add at the current main reactor level,
    /// e.g. one owned of two allowed counts as one; the result is a number of types, not of
    /// buildings.
    /// </summary>
    private int getNumBuildingsConstuctible()
    {
        int materialsAvailable = 0;
        BuildingTemplate[] templs = TemplateDB.GetAllBuildings();
        
        foreach (BuildingTemplate templ in templs) {
            if(templ.Level!=1) continue;

            int currNumBuildings = GameState.Player.CountBuildingsWithTypeID(templ.TypeID);
            int maxNumBuildings = TemplateDB.FindMaxAmountForBuildingType(templ.TypeID, GameState.Player.MainReactor.Template.Level);

            if (currNumBuildings < maxNumBuildings) materialsAvailable+=1;
        }

        return materialsAvailable;
    }


    
    /// <summary>
    /// Cache for calcBuildingValues, filled only when the template changes; the costs can be zeroed
    /// per currency in UpdateStatus and stay zero until the next template change.
    /// </summary>
    private BuildingTemplate next;
    private int nextBananaCost;
    private int nextOxyCost;
    private int nextIronCost;
    private BuildingTemplate buildingTemplate;
      
    private void calcBuildingValues()
    {
        next = TemplateDB.GetNextLevelBuildingTemplate(building.Template);
        nextBananaCost = next.CostBanana;
        nextOxyCost = next.CostOxygen;
        nextIronCost = next.CostIron;
    }

    public void UpdateStatus(Building building)
    {
        int activeSpriteCount = 0;

        // Template references are compared, so the first call with a new template also takes over
        // the passed building.
        if (buildingTemplate != building.Template)
        {
            this.building = building;
            buildingTemplate = building.Template;
            calcBuildingValues();
        }
        
        // A set build_status bit for a currency means that part of the cost is already paid, so it
        // counts as zero in the affordability check below.
        bool bananaDone=BitMaskOp.AreAnySet(building.DAO.build_status, (int)Currencies.Banana);
        bool ironDone=BitMaskOp.AreAnySet(building.DAO.build_status, (int)Currencies.Iron);
        bool oxyDone=BitMaskOp.AreAnySet(building.DAO.build_status, (int)Currencies.Oxygen);
        if(bananaDone)  nextBananaCost = 0;
        if(ironDone)    nextIronCost = 0;
        if(oxyDone)     nextOxyCost = 0;

        Currencies missingResourceType = GameState.PlayerMissesCurrency(next.CostEnergy, nextIronCost, nextOxyCost, nextBananaCost, next.CostJewels);

        // An upgrade needs a distinct next template, a positive next-level id and no missing
        // currency; it is then still blocked while the player holds no crystals.
        bool upgradeAvailable = (next != building.Template && building.Template.NextLevelTemplateID > 0 && missingResourceType == Currencies.None);
        if (GameState.Player.Crystals.Count == 0)
            upgradeAvailable = false;

        if (upgradeAvailable) activeSpriteCount++;
        
        {   Transform go = buyUnits.transform;
            // These three icons share one slot, right above the upgrade icon when that shows: with
            // base y 0 and spacing 0.2 they sit at y 0.2, otherwise at 0.
            Vector3 offsetVector = new Vector3(iconBasePosition.x, iconBasePosition.y + iconSpacing * activeSpriteCount, iconBasePosition.z);

            constructSprite.transform.localPosition = offsetVector;
            collectCrystals.transform.localPosition = offsetVector;
            go.localPosition = offsetVector;
        }

        upgradeSprite.gameObject.SetActive (upgradeAvailable);
        collectCrystals.gameObject.SetActive(false);

        if (this.building.Template.TypeID == BuildingTypes.CrystalReactor)
        {
            collectCrystals.gameObject.SetActive(true);
            activeSpriteCount++;
        }

        TrafoOn.gameObject.SetActive(false);
        TrafoOff.gameObject.SetActive(false);
        if (this.building.Template.TypeID == BuildingTypes.TransformerID)
        {
            var secs = GameState.Player.GetRemainingGlobalBuffSeconds( Properties.ResourceRate);
            // With 0 seconds left only the off icon shows; with 5 left only the on icon.
            TrafoOn.gameObject.SetActive(secs!=0);
            TrafoOff.gameObject.SetActive(secs<1);
            activeSpriteCount++;
        }

        bool showConstructionUnits = building.Template.TypeID == BuildingTypes.ConstructionCenter && getNumBuildingsConstuctible() > 0;
        if (showConstructionUnits) activeSpriteCount++;
        constructSprite.gameObject.SetActive(showConstructionUnits);
        
        bool showBuyUnits=building.Template.TypeID == BuildingTypes.Shipyard;
        if(showBuyUnits) activeSpriteCount++;
        buyUnits.gameObject.SetActive(showBuyUnits);

        CollectSprites.SetActive(false);

        // Producers other than the main reactor are collectable once they hold one reap pack:
        // capacity 1000 with a buff of 0.25 gives 1250, which with 4 packs in the integer division
        // gives a threshold of 312.
        if (building.Template.ProductionRate > 0 && building.Template.TypeID != BuildingTypes.MainReactor)
        {
            float buildingCapacity = building.Template.Capacity + building.Template.Capacity * building.GetCrystalBuffValue(Properties.ResourceCapacity);
            int reapableLevel = Mathf.CeilToInt(buildingCapacity);

            if (building.ResourceAmount >= reapableLevel / WinReapBuilding.NumReapPacks)
            {
                CollectSprites.SetActive(true);
                collectBanana.gameObject.SetActive(building.Template.TypeID == BuildingTypes.BananaGreenhouse);
                collectIron.gameObject.SetActive(building.Template.TypeID == BuildingTypes.IronMine);
                collectOxy.gameObject.SetActive(building.Template.TypeID == BuildingTypes.OxygenConverter);

                // Placed in the slot after every icon counted so far.
                CollectSprites.transform.localPosition = new Vector3(iconBasePosition.x,iconBasePosition.y + iconSpacing * activeSpriteCount,iconBasePosition.z);
                activeSpriteCount++;
            }
        }

        AllParent.gameObject.SetActive(activeSpriteCount > 0);

        // Tracking stops while the group is hidden and resumes once it is shown.
        GetComponent<Follow3dObject>().enabled = AllParent.activeInHierarchy;
    }

    void Awake()
    {
        allMarkers.Add(this);
        
        // The upgrade icon's inspector position becomes slot zero for all offsets.
        iconBasePosition = upgradeSprite.transform.localPosition;
    }

    

	void OnEnable () {
        // Refreshes on re-enable, but only after a building has been assigned.
        if(building!=null)
            UpdateStatus(building);
	}
	
	void OnDisable () {
	
	}
}
