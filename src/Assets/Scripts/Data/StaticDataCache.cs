/*
 * Persists a named entry as two ValueStore strings, the name plus "hash" and the name plus "data",
 * with the bytes stored as lowercase hex.
 */
using System;
using System.Text;
using System.Globalization;

using UnityEngine;

using Kernys.Bson;

internal static class StaticDataCache {

  private const string HashSuffix = "hash";

  private const string DataSuffix = "data";

  public static void UpdateEntry(String entryName, String hash, Byte[] entryData) {
    // Two hex characters per byte; for example, bytes 0x0A, 0xFF become "0aff".
    StringBuilder builder = new StringBuilder(entryData.Length * 2);
    foreach(byte b in entryData) {
      builder.Append(b.ToString("x2"));
    }
    String dataString = builder.ToString();
    ValueStore.WriteString(entryName + HashSuffix, hash);
    ValueStore.WriteString(entryName + DataSuffix, dataString);
  }

  /// <summary>
  /// Reverses UpdateEntry two characters at a time. A missing entry yields an empty array, and an
  /// odd trailing character is ignored. A parse error is logged and the array is still returned.
  /// </summary>
  public static Byte[] GetEntryData(String entryName) {
    String entryDataString = ValueStore.ReadString(entryName + DataSuffix, string.Empty);
    byte[] entryData = new byte[entryDataString.Length / 2];
    try {
      int n = 0, m = 0;
      while(n < entryDataString.Length - 1) {
        entryData[m] = byte.Parse(entryDataString.Substring(n, 2), NumberStyles.HexNumber);
        n += 2;
        m++;
      }
    } catch(Exception e) {
      Debug.LogWarning(entryName + " data corrupt: " + e);
      entryData.Initialize();
    }
    return entryData;
  }

  public static String GetEntryHash(String entryName) {
    return ValueStore.ReadString(entryName + HashSuffix, string.Empty);
  }

  public static void ClearEntry(String entryName) {
    ValueStore.Clear(entryName + HashSuffix);
    ValueStore.Clear(entryName + DataSuffix);
  }

}
