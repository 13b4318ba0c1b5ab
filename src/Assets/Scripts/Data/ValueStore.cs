using System;

using UnityEngine;

/// <summary>
/// The persistent key-value store of the client (settings, device id, cached static data),
/// kept in the PlayerPrefs.
/// </summary>
public static class ValueStore {

  public static int ReadInt(String key, int defaultValue) {
    return PlayerPrefs.GetInt(key, defaultValue);
  }

  public static float ReadFloat(String key, float defaultValue) {
    return PlayerPrefs.GetFloat(key, defaultValue);
  }

  public static String ReadString(String key, String defaultValue) {
    return PlayerPrefs.GetString(key, defaultValue);
  }

  public static void WriteInt(String key, int value) {
    PlayerPrefs.SetInt(key, value);
    PlayerPrefs.Save();
  }

  public static void WriteFloat(String key, float value) {
    PlayerPrefs.SetFloat(key, value);
    PlayerPrefs.Save();
  }

  public static void WriteString(String key, String value) {
    PlayerPrefs.SetString(key, value);
    PlayerPrefs.Save();
  }

  public static void Clear(String key) {
    PlayerPrefs.DeleteKey(key);
    PlayerPrefs.Save();
  }

}
