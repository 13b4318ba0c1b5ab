using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Container and readout class for central game settings.
/// </summary>
public static class GameConfiguration
{
    /// <summary>
    /// The language as a ISO 639-1 code.
    /// </summary>
    public static string Language { get; private set; }

    /// <summary>
    ///  Gets the pseudo unique device ID.
    /// </summary>
    public static string DeviceUID { get; private set; }

    /// <summary>
    /// Gets the connection timeout in seconds.
    /// </summary>
    public static float KeepAliveTimeoutDuration { get; private set; }

    /// <summary>
    /// Gets the connection timeout in timeout durations.
    /// </summary>
    public static float KeepAliveTimeoutPeriods { get; private set; }

    /// <summary>
    /// Gets the duration of one battle.
    /// </summary>
    public static float BattleDuration { get; private set; }

    /// <summary>
    /// Gets the battle update interval.
    /// </summary>
    public static int BattleUpdateInterval { get; private set; }


    /// <summary>
    /// Gets the duration of restarting the Client from the game server ending.
    /// </summary>
    public const float RestartDelayDuration = 3.0f;     // seconds [seconds]


    /// <summary>
    /// Gets the scaling between slots in the unit grid and world space.
    /// </summary>
    public const float UnitSlotToWorldScale = 5.5f;        // world space units [wu]


    /// <summary>
    /// Gets the amount of experience per one level.
    /// </summary>
    public static float CrystalsToLevelScale { get; private set; }      // gained experience:level

    /// <summary>
    /// Gets the base crystal reset/refuse cost.
    /// </summary>
    public static int CrystalFusionBaseCost { get; private set; }       // energy

    /// <summary>
    /// Gets the scale factor of the denominator of the crystal reset cost.
    /// </summary>
    public static float CrystalFusionDenominatorScale { get; private set; } // factor

    /// <summary>
    /// Gets the bias factor of the denominator of the crystal reset cost.
    /// </summary>
    public static float CrystalFusionDenominatorBias { get; private set; }  // factor

    /// <summary>
    /// Gets the bias factor of the numerator of the crystal reset cost.
    /// </summary>
    public static float CrystalFusionNumeratorBias { get; private set; }    // factor


    /// <summary>
    /// Gets the premium cost for a single banana.
    /// </summary>
    public static float PremiumPerBanana { get; private set; }      // premium:banana

    /// <summary>
    /// Gets the premium cost for a single oxygen.
    /// </summary>
    public static float PremiumPerOxygen { get; private set; }      // premium:oxygen

    /// <summary>
    /// Gets the premium cost for a single iron.
    /// </summary>
    public static float PremiumPerIron { get; private set; }        // premium:iron

    /// <summary>
    /// Gets the premium cost for a single energy.
    /// </summary>
    public static float PremiumPerEnergy { get; private set; }      // premium:energy

    /// <summary>
    /// Gets the resource tiers factor.
    /// </summary>
    public static float ResourceTiersFactor { get; private set; } // factor

    /// <summary>
    /// Gets the resource tiers values.
    /// </summary>
    public static float[] ResourceTiers { get; private set; } // array:float


    /// <summary>
    /// Gets the resource to health conversion cost factor for unit repaits.
    /// </summary>
    public static float UnitRepairCostPerHp { get; private set; }       // resource:unit health

    /// <summary>
    /// Gets the currency  to health conversion cost factor for unit repaits.
    /// </summary>
    public static float UnitRepairCoreCostPerHp { get; private set; }     // Currency:unit health

    /// <summary>
    /// Gets the drawback factor       for destroyed units refunded to the vault.
    /// </summary>
    public static float UnitDestroyDrawback { get; private set; }       // factor


    /// <summary>
    /// Gets the leaderboard page size for requested reaults (default is 20).
    /// </summary>
    public static float LeaderboardPageSize { get; private set; }       // configurated lances


    /// <summary>
    /// Gets the cost for a fixed set of crystal mining.
    /// </summary>
    public static int CrystalMiningSetCost { get; private set; }        // powerCores

    /// <summary>
    /// Gets the fixed set size for crystal mining.
    /// </summary>
    public static int CrystalMiningSetSize { get; private set; }        // crystals


    /// <summary>
    /// Map between system language names and language codes.
    /// </summary>
    private static readonly Dictionary<SystemLanguage, string> languageMap = new Dictionary<SystemLanguage, string>
    {
        { SystemLanguage.English, "en" },
        { SystemLanguage.German, "de" }
    };




    /// <summary>
    /// Initializes configuration with boot-up defaults.
    /// </summary>
    public static void Initialize(float startupTimeoutDuration)
    {
        KeepAliveTimeoutDuration = startupTimeoutDuration;
        KeepAliveTimeoutPeriods = 1.0F;
        SetupDeviceUID();
        SetupLanguage();
    }

    /// <summary>
    /// Reads configuration from server settings.
    /// </summary>
    public static void Read(StaticFileDAO data)
    {
        Dictionary<string, float> configuration = new Dictionary<string, float>(data.values.Count);
        Dictionary<string, string> strings = new Dictionary<string, string>(data.stringValues.Count);
        foreach (KeyValueDAO entry in data.values)
        {
            configuration.Add(entry.key, (float)entry.value);
        }
        foreach (StringKeyValueDAO entry in data.stringValues)
        {
            strings.Add(entry.key, entry.value);
        }

        // Sync server default values.
        KeepAliveTimeoutDuration =  ReadValue(configuration, "TIMER_TASK_KEEP_ALIVE", 30000) / 1000; // Convert to seconds.
        KeepAliveTimeoutPeriods = ReadValue(configuration, "KEEP_ALIVE_ITERATIONS", 1) + 1; // One more iteration to be shure.
        BattleDuration = ReadValue(configuration, "BATTLE_DURATION", 180);
        BattleUpdateInterval = (int)ReadValue(configuration, "BATTLE_UPDATE_INTERVAL", 15);

        CrystalsToLevelScale = ReadValue(configuration, "XP_TO_LEVEL_SCALE", 50);         // gained experience:level
        CrystalFusionBaseCost = (int)ReadValue(configuration, "CRYSTAL_ENERGY_COST", 20); // energy
        CrystalFusionDenominatorScale = ReadValue(configuration, "CRYSTAL_FUSION_DSCALE", 805);    // factor
        CrystalFusionDenominatorBias = ReadValue(configuration, "CRYSTAL_FUSION_DBIAS", -780);     // factor
        CrystalFusionNumeratorBias = ReadValue(configuration, "CRYSTAL_FUSION_NBIAS", 4900F);       // factor

        PremiumPerBanana = ReadValue(configuration, "JEWELS_TO_BANANA", 0.1F);      // premium:banana
        PremiumPerIron = ReadValue(configuration, "JEWELS_TO_IRON", 0.1F);          // premium:iron
        PremiumPerOxygen = ReadValue(configuration, "JEWELS_TO_OXYGEN", 0.1F);      // premium:oxygen
        PremiumPerEnergy = ReadValue(configuration, "JEWELS_TO_ENERGY", 0.1F);      // premium:energy
        ResourceTiersFactor = ReadValue(configuration, "RESOURCE_TIERS_FACTOR", 0.5F);      // factor
        string resourceTiersString = ReadString(strings, "RESOURCE_TIERS", "1000,10000");
        ResourceTiers = ParseFloats(resourceTiersString);   // array:float values

        UnitRepairCostPerHp = ReadValue(configuration, "UNIT_REPAIRCOST_PER_HP", 100);      // resource:unit health
        UnitRepairCoreCostPerHp = ReadValue(configuration, "UNIT_REPAIRALLCOST_PER_HP", 1);    // Currency:unit health
        UnitDestroyDrawback = ReadValue(configuration, "UNIT_DESTROY_DRAWBACK", 0.5F);      // factor

        LeaderboardPageSize = ReadValue(configuration, "LEADERBOARD_PAGE_SIZE", 20);        // configurated lances

        CrystalMiningSetCost = (int)ReadValue(configuration, "CYSTAL_MINING_BUY_POWERCORES", 100);  // powerCores
        CrystalMiningSetSize = (int)ReadValue(configuration, "CRYSTAL_MINING_DEFAULT_AMOUNT", 3);   // crystals

        configuration.Clear();
    }

    /// <summary>
    /// Reads a value from a configuration table.
    /// </summary>
    private static float ReadValue(Dictionary<string, float> configuration, string key, float defaultValue)
    {
        if (configuration.ContainsKey(key))
        {
            return configuration[key];
        }
        return defaultValue;
    }

    /// <summary>
    /// Reads a string from a configuration table.
    /// </summary>
    private static string ReadString(Dictionary<string, string> configuration, string key, string defaultString)
    {
        if (configuration.ContainsKey(key))
        {
            return configuration[key];
        }
        return defaultString;
    }

    /// <summary>
    /// Parses a comma separated string into a floating point array.
    /// </summary>
    private static float[] ParseFloats(string valuesString)
    {
        string[] partitionedValues = valuesString.Split(',');
        float[] floatValues = new float[partitionedValues.Length];
        float lastFloat = 0F;
        for (int e = 0; e < partitionedValues.Length; ++e)
        {
            float currentFloat;
            if (!float.TryParse(partitionedValues[e].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out currentFloat))
            {
                Debug.LogWarning("The value string \"" + partitionedValues[e] + "\" does not represent a valid real number! Please fix it in the database! Setting to previous entry's value. (Sam K.)");
                currentFloat = lastFloat; // setting parameter to previous entry to simplify debugging
            }
            else
            {
                lastFloat = currentFloat;
            }
            floatValues[e] = currentFloat;
        }
        return floatValues;
    }

    /// <summary>
    /// Retrieves language from device settings.
    /// </summary>
    private static void SetupLanguage()
    {
        SystemLanguage systemLanguage = Application.systemLanguage;
        // Default to English, if the detected language is unsupported.
        if (!languageMap.ContainsKey(systemLanguage))
        {
            Debug.LogWarning("Unsupported language " + systemLanguage + ", falling back to English.");
            systemLanguage = SystemLanguage.English;
        }

        // Pick the language code from the language map.
        GameConfiguration.Language = languageMap[systemLanguage];
        Debug.Log("Language is set to " + systemLanguage + " / " + GameConfiguration.Language);
    }

    /// <summary>
    /// Silently retrieves a pseudo-unique device ID.
    /// </summary>
    private static void SetupDeviceUID()
    {
        // Get the ID from the volatile value store.
        GameConfiguration.DeviceUID = ValueStore.ReadString("deviceUID", string.Empty);

        // Set the ID, if it does not already exist.
        if (GameConfiguration.DeviceUID.Length <= 0)
        {
            Debug.Log("Initializing device ID.");
            GameConfiguration.DeviceUID = SystemInfo.deviceUniqueIdentifier;
            ValueStore.WriteString("deviceUID", GameConfiguration.DeviceUID);
        }
    }
}
