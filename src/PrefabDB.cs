using UnityEngine;

/// <summary>
/// This class shows the relationship between building/unit/etc. type IDs, and graphics prefabs.
/// </summary>
public class PrefabDB : MonoBehaviour
{
    #region Inspector Variables

    public string DebrisPrefabsPath;
    public string BuildingPrefabsPath;
    public string UnitPrefabsPath;
    public string UnitPortraitPrefabsPath;
    
    /// <summary>
    /// A map of the namespaced debris prefab, indexed by debris size.
    /// </summary>
    public GameObject[] DebrisPrefabs = new GameObject[0];

    /// <summary>
    /// A map of namespaced prefabs to the building type and level.
    /// </summary>
    public BuildingTypeData[] BuildingTypes = new BuildingTypeData[0];

    /// <summary>
    /// A map of namespaced prefabs to the fleet unit type and level.
    /// </summary>
    public UnitTypeData[] UnitTypes = new UnitTypeData[0];

    #endregion


    #region Static Accessors

    private static PrefabDB activeInstance = null;

    /// <summary>
    /// Every static accessor reads this instance, so calling them before any PrefabDB has awoken
    /// throws NullReferenceException. With several PrefabDBs, the last one to awake wins.
    /// </summary>
    private void Awake()
    {
        activeInstance = this;
    }

    #endregion


    #region Public Member Functions

    /// <summary>
    /// Gets the debris prefab to bottom corner-align to its game board tile.
    /// </summary>
    public static GameObject GetDebrisPrefab(int size)
    {
        // Sizes are 1-based: size 1 reads index 0, so with three prefabs only sizes 1 to 3 are
        // valid.
        if (size < 1 || size > activeInstance.DebrisPrefabs.Length)
        {
            Debug.LogWarning("Invalid debris size " + size + " passed! Returning null.");
            return null;
        }

        return activeInstance.DebrisPrefabs[size - 1];
    }

    /// <summary>
    /// Gets the building prefab to bottom corner-align to its game board tile.
    /// </summary>
    public static GameObject GetBuildingPrefab(int typeID, int level)
    {
        GameObject buildingPrefab = null;

        // Each failed lookup logs its own message and leaves the result null, so callers must
        // handle null.
        BuildingTypeData typeData = GetBuildingTypeData(typeID);
        if (typeData != null)
        {
            BuildingLevelData levelData = GetBuildingLevelData(typeData, level);
            if (levelData != null)
            {
                buildingPrefab = levelData.BuildingPrefab;
            }
        }

        return buildingPrefab;
    }

    /// <summary>
    /// Gets the unit prefab that is controlled by FleetUnit.cs.
    /// </summary>
    public static GameObject GetUnitPrefab(int typeID, int level)
    {
        GameObject unitPrefab = null;

        UnitTypeData typeData = GetUnitTypeData(typeID);
        if (typeData != null)
        {
            UnitLevelData levelData = GetUnitLevelData(typeData, level);
            if (levelData != null)
            {
                unitPrefab = levelData.UnitPrefab;
            }
        }

        return unitPrefab;
    }

    /// <summary>
    /// Gets the unit prefab for use with UnitPortraitTransition.cs.
    /// </summary>
    public static GameObject GetUnitPortraitPrefab(int typeID, int level)
    {
        GameObject unitPortraitPrefab = null;

        UnitTypeData typeData = GetUnitTypeData(typeID);
        if (typeData != null)
        {
            UnitLevelData levelData = GetUnitLevelData(typeData, level);
            if (levelData != null)
            {
                unitPortraitPrefab = levelData.PortraitPrefab;
            }
        }

        return unitPortraitPrefab;
    }

    #endregion


    #region Private Member Functions

    private static BuildingTypeData GetBuildingTypeData(int typeID)
    {
        BuildingTypeData result = null;

        foreach (BuildingTypeData typeData in activeInstance.BuildingTypes)
        {
            // If two entries share a TypeID, the first in the array wins.
            if (typeData.TypeID == typeID)
            {
                result = typeData;
                break;
            }
        }

        if (result == null)
        {
            Debug.LogWarning("Type data for ID " + typeID + " could not be found!");
        }
        return result;
    }

    private static BuildingLevelData GetBuildingLevelData(BuildingTypeData typeData, int level)
    {
        if (typeData == null)
        {
            Debug.LogError("Invalid type data passed!");
            return null;
        }

        BuildingLevelData result = null;

        foreach (BuildingLevelData levelData in typeData.Levels)
        {
            // Levels are expected in ascending Level order. This keeps the last entry at or below
            // the requested level, but the first entry is taken even if its Level is higher. For
            // example, with Levels 1, 3 and 5, a request for level 4 gets 3, 0 gets 1 and 9 gets
            // 5. An empty Levels array gives null.
            if (levelData.Level > level && result != null)
            {
                break;
            }
            result = levelData;
        }

        if (result == null)
        {
            Debug.LogError("Upgrade data not found for type ID " + typeData.TypeID + ", level " + level + "!");
        }
        return result;
    }

    private static UnitTypeData GetUnitTypeData(int typeID)
    {
        UnitTypeData result = null;

        foreach (UnitTypeData typeData in activeInstance.UnitTypes)
        {
            // If two entries share a TypeID, the first in the array wins.
            if (typeData.TypeID == typeID)
            {
                result = typeData;
                break;
            }
        }

        if (result == null)
        {
            Debug.LogWarning("Type data for ID " + typeID + " could not be found!");
        }
        return result;
    }

    private static UnitLevelData GetUnitLevelData(UnitTypeData typeData, int level)
    {
        if (typeData == null)
        {
            Debug.LogError("Invalid type data passed!");
            return null;
        }

        UnitLevelData result = null;

        foreach (UnitLevelData levelData in typeData.Levels)
        {
            // Same fallback as the building lookup: the nearest level at or below the request,
            // otherwise the first entry; null only when Levels is empty.
            if (levelData.Level > level && result != null)
            {
                break;
            }
            result = levelData;
        }

        if (result == null)
        {
            Debug.LogError("Upgrade data not found for type ID " + typeData.TypeID + ", level " + level + "!");
        }
        return result;
    }

    #endregion
}
