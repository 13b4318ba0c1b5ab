/*
 * Builds a building's vertical stack of unit decks, one per nine template slots rounded up, and
 * scrolls between them with a tween. Setup stores the building and rebuilds. UpdateDecks destroys
 * the current decks before creating new ones, so it can run again when the layout changes. Drag
 * mode is passed on to every deck.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class UnitSlotDeckGroup : MonoBehaviour {
	public UnitSlotDeck DeckPrefab; //all decks are derived from the same prefab
	public UnitSlotCard CardPrefab; 

	Building building;

	public float DeckScrollHeight;//the camra always scrolls the amunt of one of these while switching through deck pages
	public float GroupHeight; //total amount of overall scroll
	public int totalDecks;
	private float deckHeight = 360f/100*3/3;
	private float deckSpacing = 0.2f;

	List<UnitSlotDeck> decks = new List<UnitSlotDeck>();

	public void Setup(Building building)
	{
		Debug.Log("Setup" + building.Template.Name + " deck");
		this.building=building;
		UpdateDecks ();
	}

	public void SetUnitDragMode(bool b) {
		foreach (UnitSlotDeck d in decks) {
			d.SetUnitDragMode(b);
		}
	}

	public void UpdateDecks()
	{
		if (building == null) {
			Debug.LogWarning("trying to update SlotdeckGroup without building! ABORT");
			return;
		}
		Debug.Log("Updating" + building.Template.Name + " deck");
		foreach(UnitSlotDeck deck in decks)//kill all old decks
			Destroy(deck.gameObject);
		decks.Clear();

        GroupHeight = 0f;
        // One deck is three slots tall, each SlotPixelSize/100 world units.
        deckHeight = CardPrefab.SlotPixelSize / 100 * 3;

		float floatDecks = building.Template.Slots / 9f;
		// For example, 20 slots give 20/9 = 2.22, rounded up to 3 decks, with the last one only
		// partly filled.
		totalDecks = (int)Mathf.Ceil (floatDecks);

		for(int i=0; i< totalDecks; i++) {
			addDeck(i);
		}
	}

	/// <summary>
	/// Deck 1 maps to y 0, so pages here count from one, and each later page raises the group by
	/// one DeckScrollHeight.
	/// </summary>
	public void ScrollToDeck (int deck) {
		Vector3 targetPosition = 
			new Vector3(transform.localPosition.x,
			            (deck-1)*DeckScrollHeight,
			            transform.localPosition.z);

		HOTween.To(transform, 0.25f, 
		           new TweenParms().Prop("localPosition", targetPosition, false).Ease (EaseType.EaseOutCubic));
	}

	//INTERNAL
	private void addDeck( int deckIndex) { //must be called in ascending order

        //instantiate our prefab
		UnitSlotDeck deck = (UnitSlotDeck)Instantiate (DeckPrefab);
		deck.transform.parent = transform;
		Vector3 newDeckLocalPos = Vector3.zero;
		// Each deck sits one deck height plus spacing below the previous one. GroupHeight grows by
		// the same amount, so it tracks the stack's total extent.
		newDeckLocalPos.y = -(deckIndex * deckHeight + deckIndex * deckSpacing) ;
		deck.transform.localPosition = newDeckLocalPos;
		deck.Setup (building, deckIndex, CardPrefab);

		GroupHeight += deckHeight + deckSpacing;
		decks.Add (deck);
	}

	void Start () {
		// Hides the template objects so that only their instantiated copies show.
		DeckPrefab.gameObject.SetActive (false);
		CardPrefab.gameObject.SetActive (false);
	}
	
	void Awake () {
        // Uses deckHeight as initialised, because UpdateDecks has not yet recomputed it when Awake
        // runs.
        DeckScrollHeight = deckHeight + deckSpacing;
    }

	private void OnEnable() {

	}
	
	private void OnDisable() {
		
	}
	
	private void contextUnit() {
		
	}
}
