/*
 * Runs the hangar and space-carrier screen: two side-by-side windows of unit slot decks, plus a
 * unit context panel, a unit level-up window and the crystal inventory. Setup calls createDecks,
 * which looks up the player's first hangar and carrier and builds a deck group for each one it
 * finds. updateDecks refreshes those groups, or builds them for a building that exists only now. A
 * drag runs SetDraggedUnit, then MarkDragSlotPosition as the pointer moves, then CanMoveUnit,
 * which snaps the card, sends the move to the server and settles it in UnitSetResponseCallback.
 * Opening a side panel hides the opposite window so the panel takes its place, and
 * closeAllSubwindows shows both windows again.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class WinHangar : MonoBehaviour {

	public bool unitDragMode;

 	/// <summary>
 	/// Set in Awake to the most recently woken instance, which is how other code reaches this
 	/// window.
 	/// </summary>
 	public static WinHangar ActiveInstance{ get; private set; }
	
	public List<UnitSlotCard> ActiveUnitSlotCards = new List<UnitSlotCard>();
	
	public LevelAndNameCombo tabCarrierText;
	public LevelAndNameCombo tabHangarText;
	
	public tk2dTextMesh subtitleHangarText;
	public tk2dTextMesh subtitleCarrierText;
	
	public UnitSlotDeckGroup CarrierSlotDecks;
	public UnitSlotDeckGroup HangarSlotDeck;
	
	public tk2dTextMesh Description;
	public tk2dTextMesh DeckHintHangar;
	public tk2dTextMesh DeckHintCarrier;

    public tk2dSlicedSprite SlotMarker;
  	
  	public UnitContext UnitContext;
 
    public Transform hangarWin;
    public Transform carrierWin;
 	public tk2dUIItem CloseButton;
	
 	/// <summary>
 	/// The building passed to Setup. OnEnable refreshes the decks only once this is set.
 	/// </summary>
 	Building building;
 	/// <summary>
 	/// hangar and carrier stay null when the player owns no such building, and the deck and
 	/// scroller paths check them before use.
 	/// </summary>
 	Building hangar;
 	Building carrier;
	
	/// <summary>
	/// Resting positions captured in Awake and put back by slideHangarTab and slideCarrierTab.
	/// </summary>
	private Vector3 hangarTweenEndPos;
	private Vector3 carrierTweenEndPos;

	WinLevelupUnit levelupWin;

	
    public UnitSlotCard draggedUnit = null;
    
    /// <summary>
    /// Drop target last recorded by MarkDragSlotPosition. CanMoveUnit reads it, and so does the
    /// server response callback.
    /// </summary>
    UnitSlotDeck targetUnitSlotDeck;
    int targetUnitSlotPosition;

    // pos markers

	    
    public Transform leftTransform;
    /// <summary>
    /// Panel anchors. A panel on leftTransform takes the place of the hangar window, and one on
    /// rightTransform takes the place of the carrier window.
    /// </summary>
    public Transform rightTransform;
    
    
    
    
    
    [Header("Deckscrollers")]
    public tk2dUIItem HangarDown;
    public tk2dUIItem HangarUp;
    public tk2dUIItem CarrierUp;
    public tk2dUIItem CarrierDown;
    
    public tk2dTextMesh HangarDownLabel;
    public tk2dTextMesh HangarUpLabel;
    public tk2dTextMesh CarrierUpLabel;
    public tk2dTextMesh CarrierDownLabel;
    public tk2dTextMesh HangarCurrentLabel;
    public tk2dTextMesh CarrierCurrentLabel;
    
	/// <summary>
	/// One-based index of the deck shown in each window. The scroll buttons change it, and
	/// UpdateDeckScrollers keeps it in range by hiding a button at either end.
	/// </summary>
	int currentHangarDeck = 1;
	int currentCarrierDeck = 1;
	
	/// <summary>
	/// Set by ModifyForTutorial to block the unit context panel; OnEnable clears it.
	/// </summary>
	bool onlyDraggingAllowed;

    /// <summary>
    /// One click handler serves all four scroll buttons and tells them apart by reference. It makes
    /// no bounds check, because UpdateDeckScrollers hides a button once its step would leave
    /// 1..totalDecks. The deck hint shows again only when a window is back on deck 1.
    /// </summary>
    void onScrollerClicked(tk2dUIItem obj)
    {
		if(carrier != null){
			if(obj == CarrierDown){
				currentCarrierDeck++;
				CarrierSlotDecks.ScrollToDeck(currentCarrierDeck);
				DeckHintCarrier.gameObject.SetActive(false);
			}
			else if(obj == CarrierUp){
				currentCarrierDeck--;
				CarrierSlotDecks.ScrollToDeck(currentCarrierDeck);
				DeckHintCarrier.gameObject.SetActive(currentCarrierDeck == 1);
			}
		}
      
		if(hangar != null){
			if(obj == HangarUp){
				currentHangarDeck--;
				HangarSlotDeck.ScrollToDeck(currentHangarDeck);
				DeckHintHangar.gameObject.SetActive(currentHangarDeck == 1);
			}
			
			else if(obj == HangarDown){
				currentHangarDeck++;
				HangarSlotDeck.ScrollToDeck(currentHangarDeck);
				DeckHintHangar.gameObject.SetActive(false);
			}
		}
    
		UpdateDeckScrollers();
    }

    void UpdateDeckScrollers()
    {
        // A button shows only when there is more than one deck and a further deck in its
        // direction. With 3 hangar decks and currentHangarDeck 1, HangarDown shows and HangarUp
        // hides; at deck 3 it is the reverse.
        int carrierDecks = CarrierSlotDecks.totalDecks;
        int hangarDecks = HangarSlotDeck.totalDecks;
        
        HangarDown.gameObject.SetActive(hangarDecks > 1 && currentHangarDeck < hangarDecks);
        HangarUp.gameObject.SetActive(hangarDecks > 1 && currentHangarDeck > 1);
        CarrierDown.gameObject.SetActive(carrierDecks > 1 && currentCarrierDeck < carrierDecks);
        CarrierUp.gameObject.SetActive(carrierDecks > 1 && currentCarrierDeck > 1);
        
        // The current label is the localized string plus a position such as 2/3. The up and down
        // labels give the neighbouring deck numbers even while their button is hidden, so deck 1
        // gives an up label of 0.
        HangarCurrentLabel.text = StringDB.Get(112).ToUpper() + " " + currentHangarDeck + "/" + hangarDecks;
        CarrierCurrentLabel.text = StringDB.Get(112).ToUpper() + " " + currentCarrierDeck + "/" + carrierDecks;
        
        CarrierUpLabel.text = StringDB.Get(112).ToUpper() + " " + (currentCarrierDeck-1);
        CarrierDownLabel.text = StringDB.Get(112).ToUpper() + " " + (currentCarrierDeck+1);
        HangarUpLabel.text =  StringDB.Get(112).ToUpper() + " " + (currentHangarDeck-1);
        HangarDownLabel.text =  StringDB.Get(112).ToUpper() + " " + (currentHangarDeck+1);
    }

	/// <summary>
	/// Clears the other panels and hides both deck windows. It creates the crystal inventory if
	/// none exists, then loads the unit into it.
	/// </summary>
	public void ShowCrystalWin(Unit unit){
		closeAllSubwindows();
		
		hangarWin.gameObject.SetActive(false);
		carrierWin.gameObject.SetActive(false);
		
		if(WinCrystalInventory.ActiveInstance == null){
			WinCrystalInventory.create();
		}
		
		WinCrystalInventory.ActiveInstance.SetupUnit(unit);
		WinCrystalInventory.ActiveInstance.show();
		
	}

	public void CloseLevelupWin()
	{
		// Cleared before closeAllSubwindows, so that call skips its destroy step for this window
		// and only restores the deck windows and the context panel.
		levelupWin = null;
		closeAllSubwindows();
	}
	
	public void ShowLevelupWin(Unit unit){
		HideUnitContext();
		levelupWin = WinLevelupUnit.create(unit);
		
		// A unit stored in the hangar gets the window on the right, which hides the carrier
		// window. Any other unit, and every unit when there is no hangar, uses the left side and
		// hides the hangar window.
		if(hangar != null && unit.DAO.building_ref == hangar.DAO.id){
			levelupWin.transform.parent = rightTransform;
			carrierWin.gameObject.SetActive(false);
		}
		else{
			levelupWin.transform.parent = leftTransform;
			hangarWin.gameObject.SetActive(false);
		}

		// The window starts 2 units below its anchor and slides up to it over 0.25 seconds.
		Vector3 endPos = Vector3.zero;
		Vector3 startPos = new Vector3(0,-2.0f,0);
		levelupWin.transform.localPosition = startPos;

		gameObject.SetActive(true);
		HOTween.To(levelupWin.transform, 0.25f , new TweenParms().Prop("localPosition", endPos, false));
		BuildingMarker.ShowAll(false);
	}



	/// <summary>
	/// Places the drop marker on a grid of three columns, with three rows per nine-slot page, and
	/// records the target for CanMoveUnit. With SlotPixelSize 100 (1.0 world unit) and slotPos 7:
	/// column 7 % 3 = 1 and row 7 % 9 / 3 = 2, so the marker sits at (1.0, -2.0). Slot 16 lands on
	/// the same column and row, because each page of nine starts again at the top.
	/// </summary>
	public void MarkDragSlotPosition(UnitSlotDeck unitSlotDeck, int slotPos = -1)
	{
		
		SlotMarker.transform.parent = unitSlotDeck.transform;
        float SlotPixelSize = unitSlotDeck.cardPrefab.SlotPixelSize / 100f;
        SlotMarker.transform.localPosition = new Vector3(
            (slotPos % 3) * SlotPixelSize ,
            -(slotPos % 9 / 3) * SlotPixelSize ,
            -.20f);
            
        targetUnitSlotDeck = unitSlotDeck;
        
        targetUnitSlotPosition = slotPos;
	}
	
	/// <summary>
	/// Switches both deck groups into or out of drag mode and shows the marker only while dragging.
	/// On leaving drag mode, the marker goes back under this window so it is not left inside a
	/// deck.
	/// </summary>
	public void SetUnitDragMode(bool b){
		unitDragMode = b;
		CarrierSlotDecks.SetUnitDragMode(b);
        HangarSlotDeck.SetUnitDragMode(b);
		
		if(!b){
			SlotMarker.transform.parent = transform;
		}

        Debug.LogWarning("dragmode set to " + b);
		
		SlotMarker.gameObject.SetActive(b);
	}
	
	/// <summary>
	/// Needs draggedUnit and an earlier MarkDragSlotPosition. It returns false, and sends nothing,
	/// when the target deck and slot match the card's current ones. Otherwise the card snaps to the
	/// target at once and the server is asked to confirm. The hourglass stays up until
	/// UnitSetResponseCallback, which snaps the card back if the move is refused.
	/// </summary>
	public bool CanMoveUnit(){
		if(draggedUnit.unit.Item.SlotIndex != targetUnitSlotPosition || draggedUnit.deck != targetUnitSlotDeck){
			draggedUnit.snapToDeck(targetUnitSlotDeck, targetUnitSlotPosition);

			Debug.Log("--- calling server!");
			CommandProcessor.RegisterCallback(typeof(ClientCmdUnitSetResp), UnitSetResponseCallback, this);
			ServerCmdUnitSet cmd = new ServerCmdUnitSet(draggedUnit.unit.Item.ID, targetUnitSlotDeck.building.DAO.id, targetUnitSlotPosition);
			HourGlass.ActiveInstance.Activate(true);
			ServerQueue.PushToServer(cmd);
            
			return true;
		}
		
		return false;
	}
    
    /// <summary>
    /// Deregisters itself first, so each request is handled once. A move within one building
    /// updates the unit's slot in the player inventory, and a move to another building transfers
    /// the unit there. If GameState rejects either change, the card snaps back and local data is
    /// left as it was.
    /// </summary>
    private void UnitSetResponseCallback(BaseClientCmd command, Object parameter)
    {
        CommandProcessor.DeregisterCallback(typeof(ClientCmdUnitSetResp), UnitSetResponseCallback);
        ClientCmdUnitSetResp response = (ClientCmdUnitSetResp)command;
        HourGlass.ActiveInstance.Activate(false);


        // set the stuff here
        if (response.ErrorCode == (int)ErrorCode.NoError)
        {
			
			// Uses draggedUnit.deck as it stands before the reassignment further down.
			if(draggedUnit.deck.building.DAO.id == response.unit.building_ref){
				// inside the same building
				Debug.Log("--- moving in same building!");
				if(!GameState.MovePlayerInventoryUnitTo(response.unit.id, response.unit.slot_pos )){
					resetMove();
					return;
				}
			}
			else{
				// moving unit to other building
				Debug.Log("--- moving to other building!");
				if(!GameState.TransferPlayerInventoryUnitTo(response.unit.id, response.unit.building_ref, response.unit.slot_pos )){
					resetMove();
					return;
				}
			}

			// The card's unit data and deck change only after GameState accepts the move; then all
			// decks are redrawn.
			draggedUnit.unit.SetData(response.unit);
			draggedUnit.deck = targetUnitSlotDeck;
			
			CarrierSlotDeck.ActiveInstance.UpdateDecks();

        }
        else
        {
            Debug.LogError("Error " + response.ErrorCode);
			resetMove();
        }
        
        
    }
    
    Unit currentSelectedUnit; 
    /// <summary>
    /// Selects only the card whose item ID matches the last unit opened in the context panel,
    /// deselects the rest and refreshes that card's icon. It does nothing if no unit was ever
    /// selected.
    /// </summary>
    public void reselectLastUnitcard(){
		if(currentSelectedUnit != null){
			foreach(UnitSlotCard uc in ActiveUnitSlotCards){
				bool selected = uc.unit.Item.ID == currentSelectedUnit.Item.ID;
				
				uc.SetSelected(selected);
				if(selected){
					uc.unitInfo.ScIcon.SetupUnit(uc.unit);
				}
			}
		}
    }
    
    private void resetMove()
    {
        Debug.LogError("resetMove");
        draggedUnit.snapBack();
    }


    /// <summary>
    /// Sizes the drop marker to the card's footprint. A 2-by-1 card with SlotPixelSize 100 gives a
    /// 200 by 100 marker.
    /// </summary>
    public void SetDraggedUnit(UnitSlotCard unitSlotCard)
    {
        draggedUnit = unitSlotCard;
        SlotMarker.dimensions = new Vector2(draggedUnit.slotWidth * draggedUnit.SlotPixelSize, draggedUnit.slotHeight * draggedUnit.SlotPixelSize);
    }

	/// <summary>
	/// Shows the context panel again, refilled with the last selected unit if there is one, and
	/// hides the window on the side the panel occupies.
	/// </summary>
	public void ReactivateUnitContext(){
		UnitContext.gameObject.SetActive(true);
		if(currentSelectedUnit != null){
			UnitContext.Setup(currentSelectedUnit);
		}
		
		if(UnitContext.transform.parent == leftTransform){
			hangarWin.gameObject.SetActive(false);
		}
		else{
			carrierWin.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Returns the screen to its base state. It destroys any level-up window still referenced,
	/// shows both deck windows, hides the context panel and the crystal inventory if it is active,
	/// then restores the card selection.
	/// </summary>
	public void closeAllSubwindows(){
		
		if(levelupWin != null){
			levelupWin.gameObject.SetActive(false);
			Destroy(levelupWin.gameObject);
		}
		
		hangarWin.gameObject.SetActive(true);
		carrierWin.gameObject.SetActive(true);
		UnitContext.gameObject.SetActive(false);
		
		
		if(WinCrystalInventory.ActiveInstance != null && WinCrystalInventory.ActiveInstance.gameObject.activeInHierarchy){
			WinCrystalInventory.ActiveInstance.hide();
		}

		reselectLastUnitcard();
	}
	
	/// <summary>
	/// Ignored in drag mode and in the tutorial. Clicking the unit already shown in an open panel
	/// closes the panel. Any other click closes all subwindows and places the panel on a side
	/// chosen as in ShowLevelupWin.
	/// </summary>
	public void ShowUnitContext(UnitSlotCard unitSlotCard)
	{
		if(unitDragMode || onlyDraggingAllowed) return;
		
		// Recorded even when the click only closes the panel, so reselectLastUnitcard still marks
		// this unit.
		currentSelectedUnit = unitSlotCard.unit;
		
		if(UnitContext.Selection == unitSlotCard.unit && UnitContext.gameObject.activeSelf){
			HideUnitContext();
			return;
		}
                
        closeAllSubwindows();

		if(hangar != null && unitSlotCard.unit.DAO.building_ref == hangar.DAO.id){
			UnitContext.transform.parent = rightTransform;
			carrierWin.gameObject.SetActive(false);
		}
		else{
			UnitContext.transform.parent = leftTransform;
			hangarWin.gameObject.SetActive(false);
		}

		UnitContext.transform.localPosition = Vector3.zero;
		UnitContext.gameObject.SetActive(false);
		UnitContext.Setup(unitSlotCard.unit);
	}

	/// <summary>
	/// Restores the window the panel was covering, judged by which anchor the panel is parented to,
	/// and then hides the panel.
	/// </summary>
	public void HideUnitContext()
	{
		reselectLastUnitcard();
		
		if(UnitContext.gameObject.transform.parent == leftTransform){
			slideHangarTab();
		}
		else{
			slideCarrierTab();
		}
		UnitContext.gameObject.SetActive(false);
	}


	/// <summary>
	/// Captures the windows' editor positions as their resting positions before anything moves
	/// them.
	/// </summary>
	void Awake () {
		ActiveInstance = this;
		subtitleHangarText.text = StringDB.Get(137);
		subtitleCarrierText.text = StringDB.Get(136);

		carrierTweenEndPos = carrierWin.localPosition;
		hangarTweenEndPos = hangarWin.localPosition;
	}
	
	/// <summary>
	/// Resets all subwindows and returns both deck windows to their resting positions before
	/// showing the screen.
	/// </summary>
	public void show(){
		closeAllSubwindows();
		slideHangarTab();
		slideCarrierTab();
		gameObject.SetActive(true);
	}
	
	void slideHangarTab()
	{
		hangarWin.gameObject.SetActive(true);
		hangarWin.localPosition = hangarTweenEndPos;
	}
	
	void slideCarrierTab()
	{
		carrierWin.gameObject.SetActive(true);
		carrierWin.localPosition = carrierTweenEndPos;
	}

	/// <summary>
	/// The marker is reparented before deactivation, and deactivation also runs OnDisable.
	/// </summary>
	public void hide(){

		SlotMarker.transform.parent = transform;
		gameObject.SetActive(false);
		closeAllSubwindows();

	}
	
	/// <summary>
	/// Looks up the first hangar and carrier and titles each tab with level and name. It then docks
	/// the window in the bottom-right GUI anchor and builds the decks.
	/// </summary>
	public void Setup(Building selection){
		hangar = GameState.Player.GetFirstBuildingByTypeID(BuildingTypes.Hangar);
		carrier = GameState.Player.GetFirstBuildingByTypeID(BuildingTypes.SpaceCarrier);
		
		if(hangar != null) tabHangarText.Setup(hangar.Template.Level, hangar.Template.Name);
		if(carrier != null) tabCarrierText.Setup(carrier.Template.Level, carrier.Template.Name);
		
		building = selection;
		transform.parent = PrefabLibrary.ActiveInstance.ParentGuiBottomRight;
		transform.localPosition = Vector3.zero;

		createDecks();
 	}
 	
	/// <summary>
	/// Refreshes existing deck groups. For a hangar or carrier still null, it looks the building up
	/// again and builds its decks if the building exists now.
	/// </summary>
	public void updateDecks(){
        SlotMarker.transform.parent = transform;
        
		if(carrier != null){
			CarrierSlotDecks.UpdateDecks();
		}
		else{
			carrier = GameState.Player.GetFirstBuildingByTypeID(BuildingTypes.SpaceCarrier);
			if(carrier != null){
				CarrierSlotDecks.Setup(carrier);
			}
		}
		
		
		if(hangar != null){
			HangarSlotDeck.UpdateDecks();
		}
		else{
			hangar = GameState.Player.GetFirstBuildingByTypeID(BuildingTypes.Hangar);
			if(hangar != null){
				HangarSlotDeck.Setup(hangar);
			}
		}

		
		UpdateDeckScrollers();
	}
	
	void createDecks(){
		hangar = GameState.Player.GetFirstBuildingByTypeID(BuildingTypes.Hangar);
		
		if(hangar != null){
			HangarSlotDeck.Setup(hangar);
		}

		carrier = GameState.Player.GetFirstBuildingByTypeID(BuildingTypes.SpaceCarrier);
		
		if(carrier != null){
			CarrierSlotDecks.Setup(carrier);
		}
		
		UpdateDeckScrollers();
	}

    public void remove(){ destroy(); }
    public void destroy()
    {
        gameObject.SetActive(false);
        Destroy (gameObject);
    }
    
    /// <summary>
    /// Instantiates the prefab and runs Setup on the copy.
    /// </summary>
    public static WinHangar create(Building selection){
        Debug.Log ("NEW WinHangar created!");
	    WinHangar win = Instantiate(PrefabLibrary.ActiveInstance.WinHangar) as WinHangar;
	    win.Setup(selection);
	    return win;
    }

    private void onCloseButtonClicked(){
		hide();
        BuildingContext.ActiveInstance.collapseTitlebar();
    }

    /// <summary>
    /// building is still null when this runs inside create's Instantiate, before Setup, so the deck
    /// refresh waits for a later enable. Each handler added here is removed in OnDisable, which
    /// keeps one subscription per enable.
    /// </summary>
    void OnEnable()
    {
		if(building != null) updateDecks();
		onlyDraggingAllowed = false;
		
		GuiMain.HideWorldGui(true);
		HideUnitContext();
        CloseButton.OnClick += onCloseButtonClicked;
        
        HangarUp.OnClickUIItem += onScrollerClicked;
        HangarDown.OnClickUIItem += onScrollerClicked;
        CarrierUp.OnClickUIItem += onScrollerClicked;
		CarrierDown.OnClickUIItem += onScrollerClicked;
    }

    void OnDisable()
    {
		GuiMain.HideWorldGui(false);
		HideUnitContext();

        CloseButton.OnClick -= onCloseButtonClicked;

        HangarUp.OnClickUIItem -= onScrollerClicked;
        HangarDown.OnClickUIItem -= onScrollerClicked;
        CarrierUp.OnClickUIItem -= onScrollerClicked;
        CarrierDown.OnClickUIItem -= onScrollerClicked;
    }

	/// <summary>
	/// Removes the close handler and blocks the context panel. OnEnable undoes both, so the change
	/// lasts only until the window is next enabled.
	/// </summary>
	public void ModifyForTutorial () {
		CloseButton.OnClick -= onCloseButtonClicked;
		onlyDraggingAllowed = true;
	}
}
