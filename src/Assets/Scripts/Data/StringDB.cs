using System;
using System.Collections.Generic;

/// <summary>
/// The localised texts of the client, by id, as the localization file of the static data
/// holds them. Texts may hold placeholders such as [AMOUNT] or [NAME] that the callers replace.
/// </summary>
public static class StringDB {

  // the resource names: ResourceBaseId + bit index of the currency (Premium 401 ... Energy 405)
  private const int ResourceBaseId = 400;

  // the property labels: PropertyBaseId + property (Hitpoints 410 ... ProductionRateBuff 422)
  private const int PropertyBaseId = 409;

  // the upgrade flavour texts: base + 10 * bit index of the currency + variant picked by the instance id
  private const int BuildingFlavourBaseId = 430;

  private const int UnitFlavourBaseId = 500;

  private const int FlavourVariants = 3;

  private static Dictionary<int, string> strings = new Dictionary<int, string>();

  public static void Initialize() {
    strings.Clear();
  }

  public static void Read(StaticClientLocalizationFileDAO file) {
    foreach(StaticLocalizationDAO dao in file.clientLocalization) {
      strings[dao.id] = dao.value;
    }
  }

  /// <summary>
  /// Returns the text of the id, or the id itself ("#id") if the table does not hold it.
  /// </summary>
  public static string Get(int id) {
    string value;
    if(strings.TryGetValue(id, out value)) {
      return value;
    }
    return "#" + id;
  }

  public static string getStringForResource(Currencies currency) {
    return Get(ResourceBaseId + BitIndex(currency));
  }

  public static string getPropertyString(Properties property) {
    return Get(PropertyBaseId + (int)property);
  }

  public static string getUpgradeFlavourString(int id, Currencies currency) {
    return Get(BuildingFlavourBaseId + 10 * (BitIndex(currency) - 1) + Math.Abs(id % FlavourVariants));
  }

  public static string getUnitUpgradeFlavourString(int id, Currencies currency) {
    return Get(UnitFlavourBaseId + 10 * (BitIndex(currency) - 1) + Math.Abs(id % FlavourVariants));
  }

  // None 0, Premium 1, Iron 2, Banana 3, Oxygen 4, Energy 5
  private static int BitIndex(Currencies currency) {
    int index = 0;
    for(int bits = (int)currency; bits != 0; bits >>= 1) {
      index++;
    }
    return index;
  }

}
