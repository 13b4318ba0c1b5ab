using UnityEngine;

/// <summary>
/// The decks of the player's space carrier shown outside the hangar window; rebuilt after
/// a unit was moved, repaired or trashed.
/// </summary>
public class CarrierSlotDeck : MonoBehaviour {

	public UnitSlotDeckGroup Decks;

	public static CarrierSlotDeck ActiveInstance{ get; private set; }

	public void UpdateDecks(){
		Building carrier = GameState.Player.SpaceCarrier;
		if(carrier != null){
			Decks.Setup(carrier);
		}
	}

	void Awake(){
		ActiveInstance = this;
	}
}
