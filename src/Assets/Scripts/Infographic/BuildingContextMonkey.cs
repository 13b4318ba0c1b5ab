/*
 * Picks the character figure shown in a building's context view. Setup first hides every active
 * ScreenMonkey among its children. It then activates one figure by testing the building template
 * in a fixed order: resource type first, then building type, then whether the building deals
 * damage. Any building that matches none of these gets the default figure.
 */
using UnityEngine;

public class BuildingContextMonkey : MonoBehaviour {
	
	public ScreenMonkey defaultMonkey;
	public ScreenMonkey bananaMonkey;
	public ScreenMonkey oxyMonkey;
	public ScreenMonkey ironMonkey;
	public ScreenMonkey commanderMonkey;
	public ScreenMonkey pilot1Monkey;
	public ScreenMonkey pilot2Monkey;
	public ScreenMonkey scienceMonkey;
	public ScreenMonkey commMonkey;
	public ScreenMonkey crystalMonkey;
	public ScreenMonkey exploreMonkey;
	public ScreenMonkey shipyardMonkey;
	public ScreenMonkey[] DefenseMonkeys;
	
	public void Setup (Building building) {
		ScreenMonkey[] sm = GetComponentsInChildren<ScreenMonkey>();
		
		foreach(ScreenMonkey s in sm) {
			s.gameObject.SetActive(false);
		}
		
		// Because resource type is tested first, a banana, oxygen or iron producer gets that
		// resource's figure whatever its building type.
		if (building.Template.ResourceType == Currencies.Banana) {
			bananaMonkey.gameObject.SetActive(true);
		} else if (building.Template.ResourceType == Currencies.Oxygen) {
			oxyMonkey.gameObject.SetActive(true);
		} else if (building.Template.ResourceType == Currencies.Iron) {
			ironMonkey.gameObject.SetActive(true);
		} else if (building.Template.TypeID == BuildingTypes.Hangar) {
			pilot2Monkey.gameObject.SetActive(true);
		} else if (building.Template.TypeID == BuildingTypes.ConstructionCenter) {
			scienceMonkey.gameObject.SetActive(true);
		} else if (building.Template.TypeID == BuildingTypes.SpaceCarrier) {
			pilot1Monkey.gameObject.SetActive(true);
		} else if (building.Template.TypeID == BuildingTypes.MainReactor) {
			commanderMonkey.gameObject.SetActive(true);
		}  else if (building.Template.TypeID == BuildingTypes.CrystalReactor) {
			crystalMonkey.gameObject.SetActive(true);
		} else if (building.Template.TypeID == BuildingTypes.ExplorationCenter) {
			exploreMonkey.gameObject.SetActive(true);
		} else if (building.Template.TypeID == BuildingTypes.Shipyard) {
			shipyardMonkey.gameObject.SetActive(true);
		} else if (building.Template.TypeID == BuildingTypes.TransformerID) {
			exploreMonkey.gameObject.SetActive(true);
		} else if (building.Template.DamageAmount > 0) {
			// Any building with positive damage that was not matched above gets a random defense
			// figure. The int Random.Range excludes its upper bound, so every index is valid, but
			// an empty array throws.
			DefenseMonkeys[Random.Range( 0, DefenseMonkeys.Length )].gameObject.SetActive(true);
		} else {
			defaultMonkey.gameObject.SetActive(true);
		}
	}
	
	private void OnEnable() { }
	private void OnDisable() { }
}
