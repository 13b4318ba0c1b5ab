/*
 * Holds the game's static definitions of buildings, units, crystals, loot and achievements in
 * static lookup tables filled by Read from one StaticFileDAO, and answers queries against them.
 * Read runs one setup pass per kind, and each pass clears its own tables before refilling them, so
 * a later Read replaces the data rather than merging it. Buildings, units and crystals are each
 * indexed twice: by unique template ID, and as a per-type (or per-color) list whose position
 * stands for level. The level lookups therefore depend on the static data listing each type's
 * levels in order from 1. The building pass also checks next-level links and builds per-type
 * tables of allowed counts by main reactor level.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;


public static class TemplateDB
{
    /// <summary>
    /// The dictionary of building templates indexed by the related Building Type ID (SC_BUILDING_TYPE).
    /// </summary>
    private static Dictionary<int, List<BuildingTemplate>> buildingTemplatesByTypeID = new Dictionary<int, List<BuildingTemplate>>();

    /// <summary>
    /// The dictionary of building templates indexed by their unique template ID.
    /// </summary>
    private static Dictionary<int, BuildingTemplate> buildingTemplatesByTemplateID = new Dictionary<int, BuildingTemplate>();

    /// <summary>
    /// More of a map than a dictionary, it shows the allowed amounts of building types built in conjunction with the player's reactor level.
    /// </summary>
    private static Dictionary<int, BuildingTypeAmounts> amountsByBuildingTypeID = new Dictionary<int, BuildingTypeAmounts>();
    /// <summary>
    /// Two parallel arrays for one building type: entry i means that from main reactor level
    /// MinMainReactorLevel[i] upward, the type may be built MaxTypeAmount[i] times.
    /// SetupBuildingTemplates fills both from one sorted map, so they have equal length and the
    /// levels ascend. FindMaxAmountForBuildingType relies on that order when it stops at the first
    /// level above the current one.
    /// </summary>
    private sealed class BuildingTypeAmounts
    {
        public int[] MinMainReactorLevel;
        public int[] MaxTypeAmount;
    }

    /// <summary>
    /// The minimum player level at which to unlock each building ID/template.
    /// </summary>
    private static Dictionary<int, int> playerLevelByBuildingTemplateID = new Dictionary<int, int>();

    /// <summary>
    /// The dictionary of unit templates indexed by the related Unit Type ID (SC_UNIT_TYPE).
    /// </summary>
    private static Dictionary<int, List<UnitTemplate>> unitTemplatesByTypeID = new Dictionary<int, List<UnitTemplate>>();

    /// <summary>
    /// The dictionary of unit templates indexed by their unique template ID.
    /// </summary>
    private static Dictionary<int, UnitTemplate> unitTemplatesByTemplateID = new Dictionary<int, UnitTemplate>();

    /// <summary>
    /// Crystal templates grouped by color in the order they appear in the static data;
    /// GetCrystalTemplateByColor reads list position i as level i + 1, and the last entry's Level
    /// is taken as the maximum.
    /// </summary>
    private static Dictionary<CrystalColor, List<CrystalTemplate>> crystalTemplatesByColor = new Dictionary<CrystalColor, List<CrystalTemplate>>();
    /// <summary>
    /// Crystal templates by unique template ID; a repeated ID in the data makes Dictionary.Add
    /// throw during SetupCrystalTemplates.
    /// </summary>
    private static Dictionary<int, CrystalTemplate> crystalTemplatesByTemplateID = new Dictionary<int, CrystalTemplate>();

    /// <summary>
    /// Raw loot records keyed by their _id. Unlike the template tables, this one is filled through
    /// the indexer, so a repeated ID keeps the last record instead of throwing.
    /// </summary>
    private static Dictionary<int, StaticLootDAO> lootTemplatesByID = new Dictionary<int, StaticLootDAO>();
    /// <summary>
    /// Public list that SetupAchievementTemplates clears and refills in place, so a reference taken
    /// before Read shows the new contents afterwards.
    /// </summary>
    public static List<AchievementTemplate> AchievementTemplates = new List<AchievementTemplate>();

    #region Public Methods

    /// <summary>
    /// Runs the setup passes in a fixed order; the building pass's dependency step uses the
    /// building templates filled earlier in the same call. If a pass throws, for example on a
    /// duplicate template ID, the later passes do not run and their tables keep what they held
    /// before.
    /// </summary>
    public static void Read(StaticFileDAO data)
    {
        SetupBuildingTemplates(data);
        SetupUnitTemplates(data);
        SetupCrystalTemplates(data);
        SetupLootTemplates(data);
        SetupAchievementTemplates(data);
    }

    #region Buildings

    /// <summary>
    /// Get an array of every building level existing in the static data files.
    /// </summary>
    public static BuildingTemplate[] GetAllBuildings()
    {
        // Builds a fresh array, so callers can reorder or replace its slots without affecting the
        // table; the order follows dictionary enumeration, not type or level.
        BuildingTemplate[] buildingList = new BuildingTemplate[buildingTemplatesByTemplateID.Count];
        buildingTemplatesByTemplateID.Values.CopyTo(buildingList, 0);
        return buildingList;
    }

    /// <summary>
    /// Get a list of counts joined with main reactor levels.  This is the list as defined in static data,
    /// not the validated version that is populated onto players' game boards.
    /// </summary>
    public static List<int> FindAllAmountsForBuildingType(int typeID)
    {
        // The result is flattened pairs, reactor level first and then the count allowed from that
        // level: levels {1, 3} with amounts {1, 2} give [1, 1, 3, 2].
        List<int> amounts = new List<int>();
        if (!amountsByBuildingTypeID.ContainsKey(typeID))
        {
            // A type with no dependency rows in the static data yields an empty list, not null.
            return amounts;
        }

        BuildingTypeAmounts thisBuildingAmounts = amountsByBuildingTypeID[typeID];
        for (int i = 0; i < thisBuildingAmounts.MinMainReactorLevel.Length; i++)
        {
            amounts.Add(thisBuildingAmounts.MinMainReactorLevel[i]);
            amounts.Add(thisBuildingAmounts.MaxTypeAmount[i]);
        }

        return amounts;
    }

    /// <summary>
    /// From home base main reactor level and building type ID, get the currently allowed amount.
    /// </summary>
    public static int FindMaxAmountForBuildingType(int typeID, int mainReactorLevel)
    {
        // A level of 0 or below cannot match any threshold, so it is reported and answered with 0.
        if (mainReactorLevel <= 0)
        {
            Debug.LogWarning("There is no level amount data for building type ID " + typeID + " at the invalid home base level " + mainReactorLevel + "! Returning default of 0.");
            return 0;
        }
        if (!amountsByBuildingTypeID.ContainsKey(typeID))
        {
            // A type without dependency rows gets 0 with no warning, the same answer as a level
            // below every threshold.
            return 0;
        }

        BuildingTypeAmounts thisBuildingAmounts = amountsByBuildingTypeID[typeID];
        int currentMaxAmount = 0;
        int lastIndex = -1;
        // Walks the ascending levels and keeps the last one not above the current reactor level.
        // Example: levels {1, 3, 5}, amounts {1, 2, 4}, reactor level 4: i = 0 and i = 1 pass, i =
        // 2 breaks, lastIndex = 1, and the result is 2.
        for (int i = 0; i < thisBuildingAmounts.MinMainReactorLevel.Length; i++)
        {
            if (thisBuildingAmounts.MinMainReactorLevel[i] > mainReactorLevel)
            {
                break;
            }
            lastIndex = i;
        }
        // lastIndex stays -1 when the first threshold is already above the reactor level, e.g.
        // level 1 against {2, 4}, and the answer is then 0.
        if (lastIndex >= 0)
        {
            currentMaxAmount = thisBuildingAmounts.MaxTypeAmount[lastIndex];
        }
        return currentMaxAmount;
    }

    /// <summary>
    /// Returns the Level of the last template in the type's list, which is the highest level only
    /// if the data lists levels in ascending order. An unknown type logs an error and returns -1.
    /// Every stored list has at least one entry, because setup creates a list only when adding a
    /// template to it.
    /// </summary>
    public static int GetMaxLevelForBuildingType(int typeID)
    {
        if (!buildingTemplatesByTypeID.ContainsKey(typeID))
        {
            Debug.LogError("There is no building type with ID " + typeID + "!");
            return -1;
        }
        List<BuildingTemplate> leveledBuildingTemplates = buildingTemplatesByTypeID[typeID];
        return leveledBuildingTemplates[leveledBuildingTemplates.Count - 1].Level;
    }

    /// <summary>
    /// Get the minimum player level stored for a building template, or 0 if none is stored.
    /// Used in deciding whether or not to allow player to upgrade a building.
    /// </summary>
    public static int GetMinUserLevelForBuilding(int templateID)
    {
        // Returns 0, meaning no requirement, for template IDs with no stored level.
        return (playerLevelByBuildingTemplateID.ContainsKey(templateID)) ? playerLevelByBuildingTemplateID[templateID] : 0;
    }

    public static BuildingTemplate GetBuildingTemplateByID(int templateID)
    {
        // Unknown IDs log an error and return null. SetupBuildingTemplates also calls this while
        // building the amount tables, so an unknown main building reference is reported through
        // this error.
        if (!buildingTemplatesByTemplateID.ContainsKey(templateID))
        {
            Debug.LogError("There is no building with ID " + templateID + "!");
            return null;
        }

        return buildingTemplatesByTemplateID[templateID];
    }

    public static BuildingTemplate GetBuildingTemplateByType(int typeID, int level)
    {
        // Levels are 1-based: level n maps to list index n - 1, so level 3 reads
        // leveledBuildingTemplates[2]. The template's own Level field is not consulted, so the
        // result is right only if the data lists each type's levels contiguously from 1.
        if (level < 1)
        {
            Debug.LogError("Invalid building level request value " + level + "!");
            return null;
        }
        if (!buildingTemplatesByTypeID.ContainsKey(typeID))
        {
            Debug.LogError("There is no building with type " + typeID + "!");
            return null;
        }
        List<BuildingTemplate> leveledBuildingTemplates = buildingTemplatesByTypeID[typeID];
        // Levels beyond the list count are rejected; the first entry's Name serves only to label
        // the error.
        if (level > leveledBuildingTemplates.Count)
        {
            Debug.LogError("Level " + level + " of building " + leveledBuildingTemplates[0].Name + " (" + typeID + ") does not exist!");
            return null;
        }
        return leveledBuildingTemplates[level - 1];
    }

    public static List<BuildingTemplate> GetAllBuildingTemplatesByType(int typeID)
    {
        if (!buildingTemplatesByTypeID.ContainsKey(typeID))
        {
            Debug.LogError("There is no building with type " + typeID + "!");
            return null;
        }
        // Returns the table's own list, not a copy, so a caller that adds or removes entries
        // changes what later lookups by type and level return.
        return buildingTemplatesByTypeID[typeID];
    }

    /// <summary>
    /// Returns the argument itself when NextLevelTemplateID is 0 or below, so callers can detect
    /// the top level by reference equality. After setup, any positive link left has been checked to
    /// name an existing template of the same type one level higher.
    /// </summary>
    public static BuildingTemplate GetNextLevelBuildingTemplate(BuildingTemplate currentLevelTemplate)
    {
        BuildingTemplate nextLevelTemplate = currentLevelTemplate;
        if (currentLevelTemplate.NextLevelTemplateID > 0)
        {
            nextLevelTemplate = GetBuildingTemplateByID(currentLevelTemplate.NextLevelTemplateID);
        }
        return nextLevelTemplate;
    }
    #endregion

    #region Units

    /// <summary>
    /// Get an array of every unit level existing in the static data files.
    /// </summary>
    public static UnitTemplate[] GetAllUnits()
    {
        // Same approach as GetAllBuildings: a fresh array in dictionary enumeration order.
        UnitTemplate[] unitList = new UnitTemplate[unitTemplatesByTemplateID.Count];
        unitTemplatesByTemplateID.Values.CopyTo(unitList, 0);
        return unitList;
    }

    /// <summary>
    /// Like the building version, this returns the last list entry's Level, or -1 with an error for
    /// an unknown type.
    /// </summary>
    public static int GetMaxLevelForUnitType(int typeID)
    {
        if (!unitTemplatesByTypeID.ContainsKey(typeID))
        {
            Debug.LogError("There is no unit type with ID " + typeID + "!");
            return -1;
        }
        List<UnitTemplate> leveledUnitTemplates = unitTemplatesByTypeID[typeID];
        return leveledUnitTemplates[leveledUnitTemplates.Count - 1].Level;
    }

    public static UnitTemplate GetUnitTemplateByID(int templateID)
    {
        if (!unitTemplatesByTemplateID.ContainsKey(templateID))
        {
            Debug.LogError("There is no unit with ID " + templateID + "!");
            return null;
        }

        return unitTemplatesByTemplateID[templateID];
    }

    /// <summary>
    /// Level n reads index n - 1 of the type's list, relying on the same data ordering from level 1
    /// upward; levels below 1 or past the list end log an error and return null.
    /// </summary>
    public static UnitTemplate GetUnitTemplateByType(int typeID, int level)
    {
        if (level < 1)
        {
            Debug.LogError("Invalid unit level request value " + level + "!");
            return null;
        }
        if (!unitTemplatesByTypeID.ContainsKey(typeID))
        {
            Debug.LogError("There is no unit with type " + typeID + "!");
            return null;
        }
        List<UnitTemplate> leveledUnitTemplates = unitTemplatesByTypeID[typeID];
        if (level > leveledUnitTemplates.Count)
        {
            Debug.LogError("Level " + level + " of unit " + leveledUnitTemplates[0].Name + " (" + typeID + ") does not exist!");
            return null;
        }
        return leveledUnitTemplates[level - 1];
    }

    /// <summary>
    /// Returns the same template when there is no positive link; SetupUnitTemplates has already
    /// reset broken links to 0.
    /// </summary>
    public static UnitTemplate GetNextLevelUnitTemplate(UnitTemplate currentLevelTemplate)
    {
        UnitTemplate nextLevelTemplate = currentLevelTemplate;
        if (currentLevelTemplate.NextLevelTemplateID > 0)
        {
            nextLevelTemplate = GetUnitTemplateByID(currentLevelTemplate.NextLevelTemplateID);
        }
        return nextLevelTemplate;
    }
    #endregion

    #region Crystals

    /// <summary>
    /// Get an array of all crystals existing in the static data files.
    /// </summary>
    public static CrystalTemplate[] GetAllCrystals()
    {
        CrystalTemplate[] crystalList = new CrystalTemplate[crystalTemplatesByTemplateID.Count];
        crystalTemplatesByTemplateID.Values.CopyTo(crystalList, 0);
        return crystalList;
    }

    /// <summary>
    /// The maximum is the Level of the last template listed for that color; an unknown color logs
    /// an error and returns -1.
    /// </summary>
    public static int GetMaxLevelForCrystalColor(CrystalColor color)
    {
        if (!crystalTemplatesByColor.ContainsKey(color))
        {
            Debug.LogError("There is no crystal color " + color + "!");
            return -1;
        }
        List<CrystalTemplate> leveledCrystalTemplates = crystalTemplatesByColor[color];
        return leveledCrystalTemplates[leveledCrystalTemplates.Count - 1].Level;
    }

    public static CrystalTemplate GetCrystalTemplateByID(int templateID)
    {
        if (!crystalTemplatesByTemplateID.ContainsKey(templateID))
        {
            Debug.LogError("There is no crystal with ID " + templateID + "!");
            return null;
        }

        return crystalTemplatesByTemplateID[templateID];
    }

    /// <summary>
    /// Level n reads index n - 1 of the color's list. For example, level 2 of a color with three
    /// templates returns the second crystal listed for that color in the static data.
    /// </summary>
    public static CrystalTemplate GetCrystalTemplateByColor(CrystalColor color, int level)
    {
        if (level < 1)
        {
            Debug.LogError("Invalid crystal level request value " + level + "!");
            return null;
        }
        if (!crystalTemplatesByColor.ContainsKey(color))
        {
            Debug.LogError("There is no crystal with color " + color + "!");
            return null;
        }
        List<CrystalTemplate> leveledCrystalTemplates = crystalTemplatesByColor[color];
        if (level > leveledCrystalTemplates.Count)
        {
            Debug.LogError("Level " + level + " of crystal " + color + " does not exist!");
            return null;
        }
        return leveledCrystalTemplates[level - 1];
    }

    /// <summary>
    /// Crystals carry no next-level link, so the next level is looked up by color and Level + 1. At
    /// the top level, where the maximum is not above the current Level, the argument itself is
    /// returned. An unknown color gives a maximum of -1, so the argument is also returned for any
    /// non-negative Level.
    /// </summary>
    public static CrystalTemplate GetNextLevelCrystalTemplate(CrystalTemplate currentLevelTemplate)
    {
        CrystalTemplate nextLevelTemplate = currentLevelTemplate;
        Debug.Log("maxlevel " + GetMaxLevelForCrystalColor(currentLevelTemplate.Color));
        Debug.Log("currentLevel " + currentLevelTemplate.Level);
        if (GetMaxLevelForCrystalColor(currentLevelTemplate.Color) > currentLevelTemplate.Level)
        {
            nextLevelTemplate = GetCrystalTemplateByColor(currentLevelTemplate.Color, currentLevelTemplate.Level + 1);
        }
        return nextLevelTemplate;
    }

    /// <summary>
    /// Returns the stored record itself, or null without logging for an unknown ID.
    /// </summary>
    public static StaticLootDAO GetLootByID(int ID)
    {
        return (lootTemplatesByID.ContainsKey(ID)) ? lootTemplatesByID[ID] : null;
    }
    #endregion

    #endregion

    #region Private Methods

    #region Helper
    /// <summary>
    /// Copies one static building row into a BuildingTemplate. Damage type and crystal effect IDs
    /// outside [0, ENUM_DONE) are logged and replaced by 0 before the cast, so those enum fields
    /// never hold an undefined value. Name and Description are looked up through StringDB by their
    /// text IDs.
    /// </summary>
    private static BuildingTemplate CreateBuildingTemplate(StaticBuildingDAO data)
    {
        BuildingTemplate temp = new BuildingTemplate();
        int dmgTypeID = data.damage_type_ref;
        // ENUM_DONE acts as the count of valid values: if it were 4, IDs 0 to 3 would pass, while
        // 4 or -1 would become 0.
        if (dmgTypeID < 0 || dmgTypeID >= (int)DamageType.ENUM_DONE)
        {
            Debug.LogWarning("The damage type ID " + dmgTypeID + " of building ID "
                + data._id + " is invalid! Please fix the entry in the database or add it to the DamageType enumeration! "
                + "Ignoring. (Sam K.)");
            dmgTypeID = 0;
        }
        int redFx = data.crystal_red_fx;
        int greenFx = data.crystal_green_fx;
        int blueFx = data.crystal_blue_fx;
        if (redFx < 0 || redFx >= (int)CrystalEffect.ENUM_DONE)
        {
            Debug.LogWarning("The red crystal effect ID " + redFx + " of building ID "
                + data._id + " is invalid! Please fix the entry in the database or add it to the CrystalEffect enumeration! "
                + "Ignoring. (Sam K.)");
            redFx = 0;
        }
        if (greenFx < 0 || greenFx >= (int)CrystalEffect.ENUM_DONE)
        {
            Debug.LogWarning("The green crystal effect ID " + greenFx + " of building ID "
                + data._id + " is invalid! Please fix the entry in the database or add it to the CrystalEffect enumeration! "
                + "Ignoring. (Sam K.)");
            greenFx = 0;
        }
        if (blueFx < 0 || blueFx >= (int)CrystalEffect.ENUM_DONE)
        {
            Debug.LogWarning("The blue crystal effect ID " + blueFx + " of building ID "
                + data._id + " is invalid! Please fix the entry in the database or add it to the CrystalEffect enumeration! "
                + "Ignoring. (Sam K.)");
            blueFx = 0;
        }
        temp.TemplateID = data._id;
        temp.TypeID = data.type;
        temp.Level = data.level;
        temp.NextLevelTemplateID = data.next_building_ref;
        temp.HullStrength = data.hitpoints;
        temp.ShieldEnergy = data.shield;
        temp.DamageAmount = data.damage;
        temp.DamageType = (DamageType)dmgTypeID;
        temp.DamageRadius = data.damage_radius;
        temp.Range = data.range;
        temp.AttackRate = (float)data.fire_rate;
        temp.Slots = data.slots;
        temp.CostIron = data.cost_iron;
        temp.CostBanana = data.cost_banana;
        temp.CostOxygen = data.cost_oxygen;
        temp.CostEnergy = data.cost_energy;
        temp.CostJewels = data.cost_jewels;
        temp.CostBitfield = data.cost_bitfield;
        temp.ResourceType = (Currencies)data.capacity_type;
        temp.Capacity = data.capacity;
        temp.ProductionRate = data.production_rate;
        temp.ShopCategory = data.shop_category;
        // Crystal percentages are stored per level as whole numbers and scaled to fractions here:
        // 15 becomes 0.15f.
        temp.CrystalModRed = new CrystalMod((CrystalEffect)redFx, data.crystal_red_fx_percent_per_lvl * 0.01f);
        temp.CrystalModGreen = new CrystalMod((CrystalEffect)greenFx, data.crystal_green_fx_percent_per_lvl * 0.01f);
        temp.CrystalModBlue = new CrystalMod((CrystalEffect)blueFx, data.crystal_blue_fx_percent_per_lvl * 0.01f);
        temp.Name = StringDB.Get(data.name_id);
        temp.Description = StringDB.Get(data.desc_id);
        return temp;
    }
    #endregion

    /// <summary>
    /// Builds the building tables in three passes: templates by type and by ID, then a check of
    /// every next-level link, then the allowed-amount tables from the main building dependency
    /// rows. All four tables are cleared first.
    /// </summary>
    private static void SetupBuildingTemplates(StaticFileDAO data)
    {
        buildingTemplatesByTypeID.Clear();
        buildingTemplatesByTemplateID.Clear();
        amountsByBuildingTypeID.Clear();
        playerLevelByBuildingTemplateID.Clear();

        int buildingTypeID, templateID;
        Collection<StaticBuildingDAO> buildingDataList;
        buildingDataList = data.buildings;
        BuildingTemplate template;
        List<BuildingTemplate> templateList;
        // Templates join their type's list in data order, and level lookups by type treat that
        // order as levels 1, 2, 3 and so on. A repeated _id makes Dictionary.Add throw after the
        // template has already been appended to its type list.
        foreach (StaticBuildingDAO building in buildingDataList)
        {
            buildingTypeID = building.type;
            templateID = building._id;
            if (!buildingTemplatesByTypeID.ContainsKey(buildingTypeID))
            {
                templateList = new List<BuildingTemplate>(1);
                buildingTemplatesByTypeID.Add(buildingTypeID, templateList);
            }
            else
            {
                templateList = buildingTemplatesByTypeID[buildingTypeID];
            }
            template = CreateBuildingTemplate(building);
            templateList.Add(template);
            buildingTemplatesByTemplateID.Add(templateID, template);
        }

        // Checks to make sure we have valid NextLevelTemplateID in all buildings
        foreach (BuildingTemplate bldg in buildingTemplatesByTemplateID.Values)
        {
            // A link is kept only if the target exists, has the same TypeID and is exactly one
            // level higher. Otherwise it is set to 0, which GetNextLevelBuildingTemplate reads as
            // no next level. For example, a level 2 template pointing at a level 4 template of its
            // type loses its link.
            if (bldg.NextLevelTemplateID > 0)
            {
                if (buildingTemplatesByTemplateID.ContainsKey(bldg.NextLevelTemplateID))
                {
                    template = buildingTemplatesByTemplateID[bldg.NextLevelTemplateID];
                    if (template.TypeID != bldg.TypeID)
                    {
                        Debug.LogWarning("The next level template ID " + bldg.NextLevelTemplateID + " of building template "
                            + BuildingTemplate.GetInstanceName(bldg) + " is of a different type! Setting to 0 until it is fixed in the static data. (Sam K.)");
                        bldg.NextLevelTemplateID = 0;
                    }
                    else if (template.Level != bldg.Level+1)
                    {
                        Debug.LogWarning("The next level template ID " + bldg.NextLevelTemplateID + " of building template "
                            + BuildingTemplate.GetInstanceName(bldg) + " has an invalid level! Setting to 0 until it is fixed in the static data. (Sam K.)");
                        bldg.NextLevelTemplateID = 0;
                    }
                }
                else
                {
                    Debug.LogWarning("The next level template ID " + bldg.NextLevelTemplateID + " of building template "
                        + BuildingTemplate.GetInstanceName(bldg) + " is missing! Setting to 0 until it is fixed in the static data. (Sam K.)");
                    bldg.NextLevelTemplateID = 0;
                }
            }
        }

        int refID;
        Collection<StaticBuildingMainDependencyDAO> dependencyDataList;
        BuildingTypeAmounts amounts;
        dependencyDataList = data.buildingMainDeps;
        // The outer key is the building type, the inner key is the Level of the referenced main
        // building, and the value is the allowed amount. Sorted dictionaries make the inner keys
        // come out ascending, which the per-type arrays require.
        SortedDictionary<int, SortedDictionary<int, int>> minimumQuantityMap = new SortedDictionary<int, SortedDictionary<int, int>>();
        SortedDictionary<int, int> lockData;
        foreach (StaticBuildingMainDependencyDAO dependency in dependencyDataList)
        {
            buildingTypeID = dependency.type_ref;
            if (minimumQuantityMap.ContainsKey(buildingTypeID))
            {
                lockData = minimumQuantityMap[buildingTypeID];
            }
            else
            {
                lockData = new SortedDictionary<int, int>();
                minimumQuantityMap.Add(buildingTypeID, lockData);
            }
            refID = dependency.main_building_ref;
            // The dependency row names the main building by template ID, and that template's Level
            // becomes the threshold. Two rows for the same type whose main buildings share a level
            // make SortedDictionary.Add throw.
            template = GetBuildingTemplateByID(refID);
            lockData.Add(template.Level, dependency.amount);
        }

        int lockDataSize;
        // A SortedDictionary enumerates Keys and Values in the same key order, so filling the two
        // arrays in separate loops keeps each amount paired with its level. Example: rows (level
        // 3, amount 2) and (level 1, amount 1) give MinMainReactorLevel {1, 3} and MaxTypeAmount
        // {1, 2}.
        foreach (int typeID in minimumQuantityMap.Keys)
        {
            buildingTypeID = typeID;
            lockData = minimumQuantityMap[buildingTypeID];
            lockDataSize = lockData.Count;
            amounts = new BuildingTypeAmounts();
            amounts.MinMainReactorLevel = new int[lockDataSize];
            amounts.MaxTypeAmount = new int[lockDataSize];
            int index = 0;
            foreach (int key in lockData.Keys)
            {
                amounts.MinMainReactorLevel[index++] = key;
            }
            index = 0;
            foreach (int value in lockData.Values)
            {
                amounts.MaxTypeAmount[index++] = value;
            }
            amountsByBuildingTypeID.Add(buildingTypeID, amounts);
        }
    }

    /// <summary>
    /// Mirrors CreateBuildingTemplate for unit rows: invalid damage type and crystal effect IDs are
    /// replaced by 0, and percentages are scaled to fractions. It also copies unit-only fields such
    /// as target type, speed and piercing.
    /// </summary>
    private static UnitTemplate CreateUnitTemplate(StaticUnitDAO data)
    {
        UnitTemplate temp = new UnitTemplate();
        int dmgTypeID = data.damage_type_ref;
        if (dmgTypeID < 0 || dmgTypeID >= (int)DamageType.ENUM_DONE)
        {
            Debug.LogWarning("The damage type ID " + dmgTypeID + " of unit ID "
                + data._id + " is invalid! Please fix the entry in the database or add it to the DamageType enumeration! "
                + "Ignoring. (Sam K.)");
            dmgTypeID = 0;
        }
        int redFx = data.crystal_red_fx;
        int greenFx = data.crystal_green_fx;
        int blueFx = data.crystal_blue_fx;
        if (redFx < 0 || redFx >= (int)CrystalEffect.ENUM_DONE)
        {
            Debug.LogWarning("The red crystal effect ID " + redFx + " of unit ID "
                + data._id + " is invalid! Please fix the entry in the database or add it to the CrystalEffect enumeration! "
                + "Ignoring. (Sam K.)");
            redFx = 0;
        }
        if (greenFx < 0 || greenFx >= (int)CrystalEffect.ENUM_DONE)
        {
            Debug.LogWarning("The green crystal effect ID " + greenFx + " of unit ID "
                + data._id + " is invalid! Please fix the entry in the database or add it to the CrystalEffect enumeration! "
                + "Ignoring. (Sam K.)");
            greenFx = 0;
        }
        if (blueFx < 0 || blueFx >= (int)CrystalEffect.ENUM_DONE)
        {
            Debug.LogWarning("The blue crystal effect ID " + blueFx + " of unit ID "
                + data._id + " is invalid! Please fix the entry in the database or add it to the CrystalEffect enumeration! "
                + "Ignoring. (Sam K.)");
            blueFx = 0;
        }
        temp.TemplateID = data._id;
        temp.TypeID = data.type;
        temp.Level = data.level;
        temp.NextLevelTemplateID = data.next_unit_ref;
        temp.HullStrength = data.hitpoints;
        temp.ShieldEnergy = data.shield;
        temp.DamageAmount = data.damage;
        temp.DamageType = (DamageType)dmgTypeID;
        temp.DamageRadius = data.damage_radius;
        temp.Range = data.range;
        temp.AttackRate = (float)data.fire_rate;
        temp.Slots = data.slots;
        temp.CostIron = data.cost_iron;
        temp.CostBanana = data.cost_banana;
        temp.CostOxygen = data.cost_oxygen;
        temp.CostEnergy = data.cost_energy;
        temp.CostJewels = data.cost_jewels;
        temp.CostBitfield = data.cost_bitfield;
        temp.TargetTypeID = data.target_type;
        temp.Special = data.critical;
        temp.Piercing = data.piercing;
        temp.Speed = data.speed;
        temp.ShopCategory = data.shop_category;
        temp.CrystalModRed = new CrystalMod((CrystalEffect)redFx, data.crystal_red_fx_percent_per_lvl * 0.01f);
        temp.CrystalModGreen = new CrystalMod((CrystalEffect)greenFx, data.crystal_green_fx_percent_per_lvl * 0.01f);
        temp.CrystalModBlue = new CrystalMod((CrystalEffect)blueFx, data.crystal_blue_fx_percent_per_lvl * 0.01f);
        temp.Name = StringDB.Get(data.name_id);
        temp.Description = StringDB.Get(data.desc_id);
        return temp;
    }

    /// <summary>
    /// Performs the same two passes as the first part of SetupBuildingTemplates: group templates by
    /// type in data order and index them by ID, then cut any next-level link that is missing,
    /// crosses types or skips a level. Units get no allowed-amount table.
    /// </summary>
    private static void SetupUnitTemplates(StaticFileDAO data)
    {
        Collection<StaticUnitDAO> unitDataList = data.units;
        int unitTypeID, templateID;
        unitTemplatesByTypeID.Clear();
        unitTemplatesByTemplateID.Clear();
        UnitTemplate template;
        List<UnitTemplate> templateList;
        foreach (StaticUnitDAO unit in unitDataList)
        {
            unitTypeID = unit.type;
            templateID = unit._id;
            if (!unitTemplatesByTypeID.ContainsKey(unitTypeID))
            {
                templateList = new List<UnitTemplate>(1);
                unitTemplatesByTypeID.Add(unitTypeID, templateList);
            }
            else
            {
                templateList = unitTemplatesByTypeID[unitTypeID];
            }
            template = CreateUnitTemplate(unit);
            templateList.Add(template);
            unitTemplatesByTemplateID.Add(templateID, template);
        }

        foreach (UnitTemplate unit in unitTemplatesByTemplateID.Values)
        {
            if (unit.NextLevelTemplateID > 0)
            {
                if (unitTemplatesByTemplateID.ContainsKey(unit.NextLevelTemplateID))
                {
                    template = unitTemplatesByTemplateID[unit.NextLevelTemplateID];
                    if (template.TypeID != unit.TypeID)
                    {
                        Debug.LogWarning("The next level template ID " + unit.NextLevelTemplateID + " of unit template "
                            + UnitTemplate.GetInstanceName(unit) + " is of a different type! Setting to 0 until it is fixed in the static data. (Sam K.)");
                        unit.NextLevelTemplateID = 0;
                    }
                    else if (template.Level != unit.Level + 1)
                    {
                        Debug.LogWarning("The next level template ID " + unit.NextLevelTemplateID + " of unit template "
                            + UnitTemplate.GetInstanceName(unit) + " has an invalid level! Setting to 0 until it is fixed in the static data. (Sam K.)");
                        unit.NextLevelTemplateID = 0;
                    }
                }
                else
                {
                    Debug.LogWarning("The next level template ID " + unit.NextLevelTemplateID + " of unit template "
                        + UnitTemplate.GetInstanceName(unit) + " is missing! Setting to 0 until it is fixed in the static data. (Sam K.)");
                    unit.NextLevelTemplateID = 0;
                }
            }
        }
    }

    private static CrystalTemplate CreateCrystalTemplate(StaticCrystalDAO data)
    {
        return new CrystalTemplate
        {
            TemplateID = data._id,
            Color = (CrystalColor)data.color,
            Level = data.level
        };
    }

    /// <summary>
    /// Groups crystals by color in data order and indexes them by ID. No link check runs, because
    /// GetNextLevelCrystalTemplate resolves crystal upgrades by color and level.
    /// </summary>
    private static void SetupCrystalTemplates(StaticFileDAO data)
    {
        Collection<StaticCrystalDAO> crystalDataList = data.crystals;
        crystalTemplatesByColor.Clear();
        crystalTemplatesByTemplateID.Clear();
        CrystalColor crystalColor;
        int templateID;
        CrystalTemplate template;
        List<CrystalTemplate> templateList;
        foreach (StaticCrystalDAO crystal in crystalDataList)
        {
            crystalColor = (CrystalColor)crystal.color;
            templateID = crystal._id;
            if (!crystalTemplatesByColor.ContainsKey(crystalColor))
            {
                templateList = new List<CrystalTemplate>(1);
                crystalTemplatesByColor.Add(crystalColor, templateList);
            }
            else
            {
                templateList = crystalTemplatesByColor[crystalColor];
            }
            template = CreateCrystalTemplate(crystal);
            templateList.Add(template);
            crystalTemplatesByTemplateID.Add(templateID, template);
        }
    }

    /// <summary>
    /// Stores the loot records as they are, with no conversion into a template type.
    /// </summary>
    private static void SetupLootTemplates(StaticFileDAO data)
    {
        lootTemplatesByID.Clear();

        foreach (StaticLootDAO loot in data.loots)
        {
            lootTemplatesByID[loot._id] = loot;
        }
    }

    /// <summary>
    /// Each achievement row gets a new AchievementTemplate filled by SetData and is added in data
    /// order.
    /// </summary>
    private static void SetupAchievementTemplates(StaticFileDAO data)
    {
        AchievementTemplates.Clear();
 
        foreach (StaticAchievementDAO achievement in data.achievements)
        {
            AchievementTemplate newAchievementTemplate = new AchievementTemplate();
            newAchievementTemplate.SetData(achievement);
            AchievementTemplates.Add(newAchievementTemplate);
        }
    }
    #endregion
}
