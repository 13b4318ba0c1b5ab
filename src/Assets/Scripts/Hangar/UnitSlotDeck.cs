/*
 * One page of a building's unit grid, three by three slots, where the global slot number adds nine
 * for each earlier page. Setup fetches the units stored in this page of the building's inventory
 * layout and spawns one card per unit, passing itself as the card's deck. While drag mode has it
 * registered with the input manager, Handle turns the pointer into a slot under the dragged card
 * and asks the hangar window to mark it. If placement is refused, the card's original deck and
 * slot are marked instead.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitSlotDeck : InputHandlerBase 
{
	public Building building;
	public UnitSlotCard cardPrefab;
	private int deckIndex;

    public void Setup(Building building, int deckIndex, UnitSlotCard cardPrefab)
    {
        gameObject.SetActive(true);
        this.building = building;
        this.deckIndex = deckIndex;
        this.cardPrefab = cardPrefab;

		BuildingUnitInventory bui = GameState.FetchPlayerBuildingUnitInventory(building.ID);
		if (bui == null)
		{
			Debug.LogWarning("Failed to fetch unit inventory of building " + building.GetInstanceName() + "! Ignoring. (Kim T.)");
			return;
		}
		List<Unit> unitsInDeck = new List<Unit>();
		if (!bui.FetchAllFromLayout(deckIndex, unitsInDeck))
		{
			Debug.LogWarning("Failed to fetch units from the inventory of building " + building.GetInstanceName() + "! Ignoring. (Kim T.)");
			return;
		}
		foreach(Unit unit in unitsInDeck)
		{

			var card = (UnitSlotCard)Instantiate (cardPrefab);
			card.Setup(unit, this);	
		}
    }

	public override bool Handle (InputState inputState) {
		Vector3 dragPosition = tk2dCamera.Instance.GetComponent<Camera> ().ScreenToWorldPoint (inputState.PointerPosition);
        dragPosition.x -= transform.position.x;
        dragPosition.y -= transform.position.y;
		// A world-space slot is SlotPixelSize/100 units, so dividing by half of that, flooring and
		// halving gives half-slot steps; e.g. SlotPixelSize 100 and x 1.2 gives Floor(2.4)/2 = 1.
		float cardSlotX = Mathf.Floor (dragPosition.x / ((cardPrefab.SlotPixelSize / 200f)))/2f;
		// Y is negated because rows run downward from the deck's origin.
		float cardSlotY = Mathf.Floor (-dragPosition.y / ((cardPrefab.SlotPixelSize / 200f)))/2f;

		if (cardSlotX >= 0 && cardSlotX < 3 && cardSlotY >= 0 && cardSlotY < 3)
		{
			UnitSlotCard draggedUnit = WinHangar.ActiveInstance.draggedUnit;
			// Shifting by half the card's size makes the pointer pick the card's centre rather
			// than its top-left slot.
			cardSlotX = Mathf.Floor(cardSlotX - draggedUnit.slotWidth / 2f + 0.5f);
			cardSlotY = Mathf.Floor (cardSlotY - draggedUnit.slotHeight / 2f + 0.5f);
			
			// Row-major index on the page plus nine per earlier page; e.g. row 1, column 2 on page
			// 1 gives 3+2+9 = 14.
			int slotPosition = (int)(cardSlotY*3+cardSlotX) + deckIndex*9;

			if (slotPosition >= 0 && GameState.CanPlayerInventoryUnitBePlacedAt(draggedUnit.unit, building.DAO.id, slotPosition))
				WinHangar.ActiveInstance.MarkDragSlotPosition (this, slotPosition);
			else //or cancel drag
				WinHangar.ActiveInstance.MarkDragSlotPosition (draggedUnit.deck, draggedUnit.unit.Item.SlotIndex);
		}

		return false;
	}

	public void SetUnitDragMode(bool b) {
		if (b) {
			InputManager.Register (this, 0);
		} else
			InputManager.Deregister (this, 0);
	}

	//INTRNAL
	void Start()
	{

	}

	private void OnEnable() {
	}
	
	private void OnDisable() {
		
	}

	private void contextUnit() {
		
	}
}
