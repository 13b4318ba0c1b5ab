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
			foreach (BuildingTemplate done in allCarriers) {
				if (done.Slots == 18 && carrierDeck2level == -1) {
					carrierDeck2level = done.Level;
				} else if (done.Slots == 27 && carrierDeck3level == -1) {
					carrierDeck3level = done.Level;
					break;
				}
			}
			HintText.text = hintTemplate.Replace ("[LEVEL1]", carrierDeck2level.ToString()).Replace("[LEVEL2]", carrierDeck3level.ToString());
		} else {
			var allHangars = TemplateDB.GetAllBuildingTemplatesByType( BuildingTypes.Hangar );
			foreach (BuildingTemplate done in allHangars) {
				if (done.Slots == 18 && hangarDeck2level == -1) {
					hangarDeck2level = done.Level;
				} else if (done.Slots == 27 && hangarDeck3level == -1) {
					hangarDeck3level = done.Level;
					break;
				}
			}
			HintText.text = hintTemplate.Replace ("[LEVEL1]", hangarDeck2level.ToString()).Replace("[LEVEL2]", hangarDeck3level.ToString());
		
		}
	}
}
