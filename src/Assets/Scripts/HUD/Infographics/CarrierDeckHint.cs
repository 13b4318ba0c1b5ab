/*
 * Fills a hint text with the levels at which carrier buildings (or hangar buildings, when
 * IsForHangar is set) reach 18 and 27 slots. It scans the building templates of that type and puts
 * the first matching levels into the [LEVEL1] and [LEVEL2] placeholders of string 350.
 */
using UnityEngine;

public class CarrierDeckHint : MonoBehaviour {

	public tk2dTextMesh HintText;
	public bool IsForHangar;
	int carrierDeck2level = -1;
	int carrierDeck3level = -1;
	int hangarDeck2level = -1;
	int hangarDeck3level = -1;
	
	void Awake () {
		string hintTemplate = StringDB.Get (350);

		if (!IsForHangar) {
			var allCarriers = TemplateDB.GetAllBuildingTemplatesByType( BuildingTypes.SpaceCarrier );
			foreach (BuildingTemplate template in allCarriers) {
				if (template.Slots == 18 && carrierDeck2level == -1) {
					carrierDeck2level = template.Level;
				} else if (template.Slots == 27 && carrierDeck3level == -1) {
					carrierDeck3level = template.Level;
					// Scanning stops at the first 27-slot template; a level that is never found
					// stays -1 and shows as "-1" in the text.
					break;
				}
			}
			HintText.text = hintTemplate.Replace ("[LEVEL1]", carrierDeck2level.ToString()).Replace("[LEVEL2]", carrierDeck3level.ToString());
		} else {
			var allHangars = TemplateDB.GetAllBuildingTemplatesByType( BuildingTypes.Hangar );
			foreach (BuildingTemplate template in allHangars) {
				if (template.Slots == 18 && hangarDeck2level == -1) {
					hangarDeck2level = template.Level;
				} else if (template.Slots == 27 && hangarDeck3level == -1) {
					hangarDeck3level = template.Level;
					break;
				}
			}
			HintText.text = hintTemplate.Replace ("[LEVEL1]", hangarDeck2level.ToString()).Replace("[LEVEL2]", hangarDeck3level.ToString());
		
		}
	}
}
