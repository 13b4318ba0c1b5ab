using UnityEngine;

/// <summary>
/// Container class for persistent game settings.
/// </summary>
public static class GameSettings
{
    /// <summary>
    /// The sound or effects setting, true for on, false for off.
    /// </summary>
    public static bool Sound = true;


    /// <summary>
    /// The music setting, true for on, false for off.
    /// </summary>
    public static bool Music = true;


    
    /// <summary>
    /// Loads the stored game settings.
    /// </summary>
    public static void Load() {
        // A missing key defaults to 1, so both settings start on; any positive stored value reads
        // as on.
        Sound = PlayerPrefs.GetInt("sound", 1) > 0;
        Music = PlayerPrefs.GetInt("music", 1) > 0;
    }


    
    /// <summary>
    /// Stores the current game settings.
    /// </summary>
    public static void Save() {
        // A bool converts to 1 or 0, matching the check in Load.
        PlayerPrefs.SetInt("sound", System.Convert.ToInt32(Sound));
        PlayerPrefs.SetInt("music", System.Convert.ToInt32(Music));
        PlayerPrefs.Save();
    }
    

    /// <summary>
    /// Deletes all local storage.
    /// </summary>
    public static void Delete() {
        // Removes every PlayerPrefs key, not only these two; the Sound and Music fields keep their
        // values until Load runs.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
    }
}
