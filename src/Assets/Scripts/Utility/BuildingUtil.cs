/*
 * Maps a currency to its storage building type and opens the context of the building
 * FindLowestBuildingOfType returns, with the level-up view shown after a delay.
 */
using UnityEngine;

public static class BuildingUtil
{
    public static void UpgradeStorageRemote(Currencies currency)
    {
		int templateType;
        switch (currency)
        {
            case Currencies.Iron:
				templateType = BuildingTypes.IronStorage;
                break;
            case Currencies.Banana:
				templateType = BuildingTypes.BananaStorage;
                break;
            case Currencies.Oxygen:
				templateType = BuildingTypes.OxygenTank;
                break;
            case Currencies.Energy:
				// Energy maps to the main reactor rather than a storage type.
				templateType = BuildingTypes.MainReactor;
                break;
		// An unknown currency logs a warning and returns, and a null building result opens
		// nothing.
		default:
			Debug.LogWarning ("Unknown currency " + currency + "!");
			return;
        }
		Building lowestStorage = GameState.Player.FindLowestBuildingOfType (templateType);
		if(lowestStorage != null) {
			HourGlass.ActiveInstance.Activate (true);
			BuildingContext.create (lowestStorage, true);
			BuildingContext.ActiveInstance.ShowLevelupDelayed (1f);
		}
    }

}
