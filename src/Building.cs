using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Gives an instance for a building.
/// </summary>
public sealed class Building
{
    /// <summary>
    /// Gets the battle state of the building.
    /// </summary>
    public BattleState BattleState { get; private set; }
    

    /// <summary>
    /// Gets the unique ID for synchronizing to the server.
    /// </summary>
    public int ID { get; private set; }


    /// <summary>
    /// Gets the data of a persistent building.
    /// </summary>
    public BuildingDAO DAO { get; private set; }


    /// <summary>
    /// Gets the building type template.
    /// </summary>
    public BuildingTemplate Template { get; private set; }


    /// <summary>
    /// Gets the amount of stored energy, honey, oxygen or lead in the building. This is a cache for interior rendering only.
    /// </summary>
    public int ResourceAmount { get; private set; }

    /// <summary>
    /// The graphical proxy correspondig to the instance.
    /// </summary>
    public GameObject View;


    /// <summary>
    /// Link to this building's grid cell when loaded in a base screen.
    /// </summary>
    public int CellIndex = -1;


    /// <summary>
    /// Contains crystal buff values for random access that are computed as needed.
    /// </summary>
    private float[] CrystalBuffValues = new float[(int)Properties.LastMonitoredPropertyID]; // values at index ProperyType[index], e.g. Crystal.DamageRed == 1 => [1] etc.

    /// <summary>
    /// Retrieves the data values value for the given data type.
    /// </summary>
    public void WriteCrystalBuffValuesTo(float[] propertyValues)
    {
        System.Array.Copy(CrystalBuffValues, propertyValues, propertyValues.Length);
    }


    /// <summary>
    /// Sets the data values value for the given data type.
    /// </summary>
    public void ReadCrystalBuffValuesFrom(float[] propertyValues)
    {
        System.Array.Copy(propertyValues, CrystalBuffValues, propertyValues.Length);
    }


    /// <summary>
    /// Retrieves the relative amount of crystal bonus for the given property for the effect computation.
    /// </summary>
    public float GetCrystalBuffValue(Properties property)
    {
        int index = (int)property;
        return CrystalBuffValues[index];
    }


    /// <summary>
    /// Sets the building's data instance.
    /// </summary>
    public void SetData(BuildingDAO buildingDAO)
    {
        DAO = buildingDAO;
        ID = buildingDAO.id;
        CellIndex = buildingDAO.pos;
        ResourceAmount = buildingDAO.fill_level;
        CalculateCrystalBuffs(); // calculates crystal buffs for this building's type if crystals are slotted
    }


    /// <summary>
    /// Sets the building's data instance and template.
    /// </summary>
    public void SetData(BuildingDAO buildingDAO, BuildingTemplate buildingTemplate)
    {
        Template = buildingTemplate;
        SetData(buildingDAO);
    }


    /// <summary>
    /// Adds the amount to the building's resource, clamped at its crystal-buffed capacity.
    /// </summary>
    public void TransferResource(int amount)
    {
        ResourceAmount = (int)Mathf.Min(ResourceAmount + amount, Template.Capacity + Template.Capacity * CrystalBuffValues[(int)Properties.ResourceCapacity]);
    }


    /// <summary>
    /// Gets the building's instance template name with appended ID and level.
    /// </summary>
    public string GetInstanceName()
    {
        return BuildingTemplate.GetInstanceName(Template) + " (ID: " + ID + ")";
    }


    /// <summary>
    /// Partially initialized a building instance for dummy data to lean upon.
    /// </summary>
    public static Building Create(BuildingTemplate buildingTemplate)
    {
        return new Building
        {
            ID = -1,
            CellIndex = -1,
            BattleState = new BattleState(),
            Template = buildingTemplate
        };
    }


    /// <summary>
    /// Initializes the unit and crystal inventories of the user's buildings.
    /// </summary>
    public static void SetupInventories(User user)
    {
        // Select all required buildings.
        foreach (Building b in user.Buildings)
        {
            if (b.Template.Slots <= 0)
            {
                continue;
            }

            int typeID = b.Template.TypeID;
            if (typeID == BuildingTypes.SpaceCarrier || typeID == BuildingTypes.Hangar)
            {
                user.CreateBuildingUnitInventory(b);
            }
            else if (typeID == BuildingTypes.CrystalReactor)
            {
                user.CreateBuildingCrystalInventory(b);
            }
        }
    }


    /// <summary>
    /// Initializes the crystal buff context of the building.
    /// </summary>
    public void CalculateCrystalBuffs()
    {
        // Clear previous results.
        System.Array.Clear(CrystalBuffValues, 0, CrystalBuffValues.Length);

        // Select all slotted crystals of this building that have been dragged & dropped.
        List<Crystal> slottedCrystals = new List<Crystal>(3);
        GameState.FindSlottedPlayerBuildingCrystals(ID, slottedCrystals);

        // Build initial caches.
        if (slottedCrystals.Count > 0)
        {
            // Choose buff factor according to slotted crystal.

            CrystalMod modRed = Template.CrystalModRed;
            CrystalMod modGreen = Template.CrystalModGreen;
            CrystalMod modBlue = Template.CrystalModBlue;

            int tmpEffectRed = (int)modRed.GetEffectAsProperty(); //index of the effect represented as property->see: Propertie enum 
            int tmpEffectGreen = (int)modGreen.GetEffectAsProperty();
            int tmpEffectBlue = (int)modBlue.GetEffectAsProperty();

            bool checkRedMod = !(modRed.Effect == CrystalEffect.None); // is the specific crystal is considered in the effect?
            bool checkGreenMod = !(modGreen.Effect == CrystalEffect.None);
            bool checkBlueMod = !(modBlue.Effect == CrystalEffect.None);

            // Fill buff factor.
            foreach (Crystal tmpCrystal in slottedCrystals)
            {
                CrystalColor crystalColor = tmpCrystal.Template.Color;

                if (crystalColor == CrystalColor.Red)
                {
                    if (checkRedMod)
                    {
                        CrystalBuffValues[tmpEffectRed] += modRed.ComputeEffectBonusOf(tmpCrystal);
                    }
                }
                else if (crystalColor == CrystalColor.Green)
                {
                    if (checkGreenMod)
                    {
                        CrystalBuffValues[tmpEffectGreen] += modGreen.ComputeEffectBonusOf(tmpCrystal);
                    }
                }
                else if (crystalColor == CrystalColor.Blue)
                {
                    if (checkBlueMod)
                    {
                        CrystalBuffValues[tmpEffectBlue] += modBlue.ComputeEffectBonusOf(tmpCrystal);
                    }
                }
            }
        }

        // Reinitialize the battle state with the changed buffs.
        this.BattleState.Initialize(this, false);
    }


    /// <summary>
    /// Starts the server-dependent resource timers.
    /// </summary>
    public static void SetupTimers(User user)
    {
        BuildingResourceTimer.Initialize();
        foreach (Building b in user.Buildings)
        {
            BuildingTemplate template = b.Template;
            if (template.ProductionRate <= 0 || template.Capacity <= 0 || template.ResourceType == Currencies.None)
            {
                continue;
            }
            BuildingResourceTimer.Start(b);
        }
    }
}


/// <summary>
/// Instance for building type templates.
/// </summary>
public sealed class BuildingTemplate
{
    /// <summary>
    /// For providing a combat state.
    /// </summary>
    public int TemplateID = -1;


    /// <summary>
    /// Gets the descriptive template name.
    /// </summary>
    public string Name;


    /// <summary>
    /// Gets the level of the template.
    /// </summary>
    public int Level = -1; // level of the building type.


    /// <summary>
    /// Gets the combat value of one buillding of this template.
    /// </summary>
    public int DamageAmount; // combat info. how much
    

    /// <summary>
    /// Gets the combat damage type of one buillding of this template.
    /// </summary>
    public DamageType DamageType; // laser, exlosion, shield


    /// <summary>
    /// Gets the attacking damage range of one buillding of this template.
    /// </summary>
    public float DamageRadius; // combat area info. how much area it affects


    /// <summary>
    /// Gets the base radius of a building that initiates destruction areas when destroyed. used for ai.
    /// </summary>
    public float Range;


    /// <summary>
    /// Gets the combat rate of one buillding of this template.
    /// </summary>
    public float AttackRate;


    /// <summary>
    /// Gets the data type of one buillding of this template.
    /// </summary>
    public int TypeID = -1;


    /// <summary>
    /// Provides a unique id to the new building template type for upgrading.
    /// </summary>
    public int NextLevelTemplateID = -1; // next building template id.


    /// <summary>
    /// Gets the Commander/Worker HP costs for the of one buillding of this template.
    /// </summary>
    public int HullStrength = 1;
    

    /// <summary>
    /// Gets the Commander/Worker AP costs for the of one buillding of this template.
    /// </summary>
    public int ShieldEnergy = 1;


    /// <summary>
    /// Gets the Base Building's unit and crystal inventory sizes of one building of this template.
    /// </summary>
    public int Slots = -1;


    /// <summary>
    /// Gets the iron building costs of one buillding of this template.
    /// </summary>
    public int CostIron = -1;


    /// <summary>
    /// Gets the banana building costs of one buillding of this template.
    /// </summary>
    public int CostBanana = -1;

    /// <summary>
    /// Gets the oxygen building costs of one buillding of this template.
    /// </summary>
    public int CostOxygen = -1;

    /// <summary>
    /// Gets the energy building costs of one buillding of this template.
    /// </summary>
    public int CostEnergy = -1;

    /// <summary>
    /// Gets the premium building costs of one buillding of this template.
    /// </summary>
    public int CostJewels = -1;


    /// <summary>
    /// Gets the shop building costs per template set by the cost bitfield.
    /// bits: 1 -> jewels, 2 -> banana, 4 -> iron, 8 -> oxygen , 16 -> energy \
    /// e.g. 9  = 8 + 1 = oxygen + jewels, 31  = 1 + 2+ 4 + 8 + 16 = energy + oxygen + iron + banana + premium
    /// </summary>
    public int CostBitfield;


    /// <summary>
    /// Gets the resource type. Gets the environment for building of the utility buildings. See GlobalConstants.RESOURCE* and GlobaConstants.CURRENCY* for avaiable inputs.
    /// </summary>
    public Currencies ResourceType;

    
    /// <summary>
    /// Gets the resource capacity. At least 0 to enable instance template implementation. Bytes,Watts, m
    /// </summary>
    public int Capacity;


    /// <summary>
    /// Gets the resource production rate. At least 0 to enable instance template implementation. bytes, watts m
    /// </summary>
    public int ProductionRate;


    /// <summary>
    /// Gets the building's short description text.
    /// </summary>
    public string Description;


    /// <summary>
    /// Gets the building's base category from server.
    /// </summary>
    public int ShopCategory = -1; // Shoplist Category


    /// <summary>
    /// Gets the crystal's red effect
    /// </summary>
    public CrystalMod CrystalModRed = new CrystalMod(CrystalEffect.None, 0.0f);


    /// <summary>
    /// Gets the crystal's blue effect
    /// </summary>
    public CrystalMod CrystalModBlue = new CrystalMod(CrystalEffect.None, 0.0f);


    /// <summary>
    /// Gets the crystal's green effect
    /// </summary>
    public CrystalMod CrystalModGreen = new CrystalMod(CrystalEffect.None, 0.0f);


    /// <summary>
    /// The minimum level required to build this building the main reactor.
    /// </summary>
    public int MainReactorMinLevel = -1;


    /// <summary>
    /// Gets the combined name with the specified level.
    /// </summary>
    public static string GetInstanceName(BuildingTemplate template)
    {
        return template.Name + " L" + template.Level;
    }
}
