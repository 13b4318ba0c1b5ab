/*
 * Drives the crystal inventory window. It fills an inventory deck from the player's first crystal
 * reactor and, depending on whether Setup or SetupUnit was called, opens a slotting window for a
 * building or unit, or a fusion window, beside it. While a card is dragged, CanMoveUnit works out
 * what a drop means from the hovered triplet slot, fusion slot or deck position, and either
 * rearranges cards locally or calls SetCrystalSlot. SetCrystalSlot sends a crystal-set command to
 * the server and remembers the card. The one-shot response callback then rewrites the crystal's
 * data, the reactor inventory, the deck, the triplet and the stat displays.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using System;

public class WinCrystalInventory : MonoBehaviour {
		
	/// <summary>
	/// True between SetCrystalDragMode(true) and SetCrystalDragMode(false); ShowUnitContext returns
	/// at once while it is set.
	/// </summary>
	public bool unitDragMode = false;
	
	public tk2dTextMesh tabCrystalText;
	public tk2dTextMesh subtitleCrystalText;
	public CrystalSlotDeck InventorySlotDeck;
	public tk2dUIScrollableArea InventoryScroller;
	public tk2dSlicedSprite SlotMarker;
	
	/// <summary>
	/// Only Setup changes this; when true the deck is built for fusion and testFusionable forwards
	/// cards to the fusion window.
	/// </summary>
	public bool fusionMode = false;
	
	/// <summary>
	/// Every card in this list is deselected whenever the window is enabled or disabled.
	/// </summary>
	public List<CrystalSlotCard> ActiveCrystalSlotCards = new List<CrystalSlotCard>();
	
	// the fusionbuilding where all the fusing take place
	private Building fusionBuilding;
	
	/// <summary>
	/// Assigned in Awake, so it refers to the most recently created window, not necessarily the one
	/// being shown.
	/// </summary>
	public static WinCrystalInventory ActiveInstance { get; private set; }
	/// <summary>
	/// Set by SetDraggedCrystal; CanMoveUnit and resetMove read it, so it must be set before a drop
	/// is evaluated.
	/// </summary>
	public CrystalSlotCard draggedCrystal;
	
	/// <summary>
	/// Slide-in tween endpoints captured in Awake: the end is the prefab's local position and the
	/// start is 5 units below it.
	/// </summary>
	private Vector3 TweenStartPos;
	private Vector3 TweenEndPos;

	/// <summary>
	/// Inventory source for the deck and the server callback: always the player's first crystal
	/// reactor, whatever context is shown.
	/// </summary>
	private Building building;
	/// <summary>
	/// The two setup methods set exactly one of contextUnit and contextBuilding and clear the
	/// other.
	/// </summary>
	private Unit contextUnit;
	private Building contextBuilding;
	 
	/// <summary>
	/// Card of the most recent SetCrystalSlot request; the server callback applies the response to
	/// this card's crystal.
	/// </summary>
	private CrystalSlotCard currentCrystalCard;
	
	/// <summary>
	/// Deck slot last marked during a drag; CanMoveUnit snaps the card there when no slot container
	/// takes the drop.
	/// </summary>
	private int targetCrystalSlotPosition;
	
	/// <summary>
	/// Size of one card slot in local units, SlotPixelSize divided by 100, so 128 pixels gives
	/// 1.28.
	/// </summary>
	private float cardPrefabScalefactor;
	
	public void MarkDragSlotPosition(int slotPos = -1)
	{
		// Parenting the marker to the deck puts its local position in the deck's slot grid;
		// SetCrystalDragMode(false) moves it back under the window.
		SlotMarker.transform.parent = InventorySlotDeck.transform;
		// Three slots per row, wrapping back to the top row every nine slots: slotPos 7 gives
		// column 1, row 2, so (1, -2) times the factor, while slotPos 10 gives (1, 0). The default
		// -1 gives (-1, 0) times the factor, because the C# remainder keeps the sign.
		SlotMarker.transform.localPosition = new Vector3((slotPos % 3) * cardPrefabScalefactor, -((slotPos % 9) / 3) * cardPrefabScalefactor);
		targetCrystalSlotPosition = slotPos;
	}
	
	public void SetCrystalDragMode(bool b)
	{
		unitDragMode = b;
		// The scroller stays disabled for the whole drag and is re-enabled when drag mode ends.
		InventoryScroller.enabled = !b;
		InventorySlotDeck.SetUnitDragMode(b);	
		if (!b) SlotMarker.transform.parent = transform;
	}
	
	// allows movement of crystals from hangar
	// to | between crystal slots on units
	public bool CanMoveUnitUnit()
	{
		// Unit context, three outcomes checked in order: an attached crystal of this unit moved to
		// a different triplet slot, an inventory crystal dropped on any triplet slot, or an
		// attached crystal dropped on the deck. Each success sends a server request and returns
		// true. Requires CrystalSlotTriplet.ActiveInstance to exist.
		int tripletTargetPos = CrystalSlotTriplet.ActiveInstance.slotTargetPos;
		Crystal theCrystal = draggedCrystal.crystal;
		
		// Any negative target position counts as not hovering a slot.
		bool hoversTripletSlot = tripletTargetPos > -1 ? true : false;
		
		bool toBeAttached = theCrystal.Status == CrystalStatus.Attached ? true : false;		
		
		// The unit_ref check keeps crystals attached to another unit out of this branch; dropping
		// a crystal on its own current slot matches no case.
		if (toBeAttached && hoversTripletSlot && (tripletTargetPos != theCrystal.CrystalDAO.slot_pos)
			&& (theCrystal.CrystalDAO.unit_ref == contextUnit.DAO.id))
		{
			SetCrystalSlot(draggedCrystal, -1, contextUnit.DAO.id, tripletTargetPos, (int)CrystalStatus.Attached);
			draggedCrystal.PositionInTripletSlot(tripletTargetPos, CrystalSlotTriplet.ActiveInstance);
			Soundman.ActiveInstance.PlayGui(Soundman.ActiveInstance.CrystalSlot, 0.5f, 1.5f);
			Debug.Log("moved to different slotpos of triplet");
			return true;
		}
		else if (!toBeAttached && hoversTripletSlot)
		{
			SetCrystalSlot(draggedCrystal, -1, contextUnit.DAO.id, tripletTargetPos, (int)CrystalStatus.Attached);
			draggedCrystal.PositionInTripletSlot(tripletTargetPos, CrystalSlotTriplet.ActiveInstance);
			Soundman.ActiveInstance.PlayGui(Soundman.ActiveInstance.CrystalSlot, 0.5f, 1.5f);
			Debug.Log("moved from inventory to triplet");
			return true;
		}
		else if (toBeAttached && InventorySlotDeck.IsDropTarget())
		{
			// Detaching sends building and unit ids of -1, slot 0 and the Inventory status.
			SetCrystalSlot(draggedCrystal, -1, -1, 0, (int)CrystalStatus.Inventory);
			Soundman.ActiveInstance.PlayGui(Soundman.ActiveInstance.CrystalRemove, 0.5f, 1.5f);
			Debug.Log("moved from triplet to inventory");
			return true;
		}
		return false;
	}
	
	// returns true if the crystal has been moved as option
	public bool CanMoveUnit()
	{
		// Checked first, so a unit context never reaches the building triplet, fusion or
		// deck-reorder logic below.
		if (contextUnit != null) return CanMoveUnitUnit();
		
		Crystal theCrystal = draggedCrystal.crystal;
							
		//triplet logic
		if (CrystalSlotTriplet.ActiveInstance != null && CrystalSlotTriplet.ActiveInstance.gameObject.activeInHierarchy)
		{
			// Building version of the triplet cases, comparing building_ref with contextBuilding.
			// If a triplet is active but no case matches, control falls through to the deck
			// reorder check at the end.
			int tripletTargetPos = CrystalSlotTriplet.ActiveInstance.slotTargetPos;
			bool hoversTripletSlot = tripletTargetPos > -1 ? true : false;
		
			bool toBeAttached = theCrystal.Status == CrystalStatus.Attached ? true : false;		
			
			if (toBeAttached && hoversTripletSlot && (tripletTargetPos != theCrystal.CrystalDAO.slot_pos)
				&& (theCrystal.CrystalDAO.building_ref == contextBuilding.ID))
			{
				SetCrystalSlot(draggedCrystal, contextBuilding.ID, -1, tripletTargetPos, (int)CrystalStatus.Attached);
				draggedCrystal.PositionInTripletSlot(tripletTargetPos, CrystalSlotTriplet.ActiveInstance);
				Soundman.ActiveInstance.PlayGui(Soundman.ActiveInstance.CrystalSlot, 0.5f, 1.5f);
				Debug.Log("moved to different slotpos of triplet");
				return true;
			}
			else if (!toBeAttached && hoversTripletSlot)
			{
				Soundman.ActiveInstance.PlayGui(Soundman.ActiveInstance.CrystalSlot, 0.5f, 1.5f);
				SetCrystalSlot(draggedCrystal, contextBuilding.ID, -1, tripletTargetPos, (int)CrystalStatus.Attached);
				draggedCrystal.PositionInTripletSlot(tripletTargetPos, CrystalSlotTriplet.ActiveInstance);
				Debug.Log("moved from inventory to triplet");
				return true;
			}	
			else if (toBeAttached && InventorySlotDeck.IsDropTarget())
			{
				SetCrystalSlot(draggedCrystal, -1, -1, 0, (int)CrystalStatus.Inventory);
				//move to inventory
				Soundman.ActiveInstance.PlayGui(Soundman.ActiveInstance.CrystalRemove, 0.5f, 1.5f);
				Debug.Log("moved from triplet to inventory");
				return true;
			}	
		}
		else if (CrystalFusionSlotDuplet.ActiveInstance != null && CrystalFusionSlotDuplet.ActiveInstance.gameObject.activeInHierarchy)
		{
			// Fusion placement is local only: the crystal is excluded from the reactor inventory
			// and the deck is rebuilt, with no server request. A miss here returns false without
			// trying a deck reorder.
			int fusionTargetPos = CrystalFusionSlotDuplet.ActiveInstance.slotTargetPos;

			if (fusionTargetPos > -1)
			{
				BuildingCrystalInventory inventory = GameState.FetchPlayerBuildingCrystalInventory(building.ID);
				inventory.Exclude(theCrystal);
				
				draggedCrystal.PositionInFusionSlot(fusionTargetPos, CrystalFusionSlotDuplet.ActiveInstance);
				updateDecks();
				Debug.Log("positioned in fusionSlot " + fusionTargetPos);
				return true;
			}else if (draggedCrystal.isInFusionSlot && InventorySlotDeck.IsDropTarget())
			{
				// A card dragged out of a fusion slot onto the deck is removed from the duplet
				// before the deck is rebuilt.
				CrystalFusionSlotDuplet.ActiveInstance.RemoveCard(draggedCrystal);
				updateDecks();
				Debug.LogWarning("HOMEE");
				return true;
			}
			return false;
		}		
		
		// Deck reorder: the card snaps to the marked slot only when that differs from its current
		// SlotIndex.
		if (theCrystal.Item.SlotIndex != targetCrystalSlotPosition)
		{
			draggedCrystal.snapToDeck(InventorySlotDeck, targetCrystalSlotPosition);
			Debug.Log("--- calling server!");
			return true;
		}
					
		
		return false;
		
	}
	
	public void FillSecondFusionSlot(int templateId, int targetSlot)
	{
		// Takes the first reactor crystal with the given template id, excludes it from the
		// inventory and places a cached card for it in targetSlot. It then rebuilds the deck and
		// returns the card to the cache. With no match, only a warning is logged.
		BuildingCrystalInventory inventory = GameState.FetchPlayerBuildingCrystalInventory(building.ID);
		Crystal correspondingCrystal = inventory.GetFirstOfType(templateId);
		if (correspondingCrystal != null){
			inventory.Exclude(correspondingCrystal);
			CrystalSlotCard slotCard = CrystalSlotCard.getFromCache();
			slotCard.Setup(correspondingCrystal, null, 1, false, false, 0);
			slotCard.PositionInFusionSlot(targetSlot, CrystalFusionSlotDuplet.ActiveInstance);
			updateDecks();
			slotCard.returnToCache();
		}else{
			Debug.LogWarning("no correspondent crystal found!");
		}
	}
	
	
	private void moveCrystal()
	{
	}
	
	private void resetMove()
	{
		Debug.LogError("resetMove");
		draggedCrystal.snapBack();
	}
	
	void Awake()
	{
		ActiveInstance = this;
		
		tabCrystalText.text = StringDB.Get(117);
		subtitleCrystalText.text = StringDB.Get(140);
	
		cardPrefabScalefactor = PrefabLibrary.ActiveInstance.CrystalSlotCard.SlotPixelSize / 100f;
		SlotMarker.gameObject.SetActive(false);
		
		TweenEndPos = gameObject.transform.localPosition;
		TweenStartPos = new Vector3(TweenEndPos.x, TweenEndPos.y-5, TweenEndPos.z);
	}
	
	public void SetDraggedCrystal(CrystalSlotCard crystalSlotCard)
	{
		draggedCrystal = crystalSlotCard;
		
		// Also puts whichever slot container is showing into drag mode.
		awakeTriplet(true);
	}
	
	public void awakeTriplet(bool value) {
			// The triplet takes precedence; the fusion duplet is only used when no triplet is
			// active, and nothing happens if neither is.
			if (CrystalSlotTriplet.ActiveInstance != null && CrystalSlotTriplet.ActiveInstance.gameObject.activeInHierarchy)
			{
				CrystalSlotTriplet.ActiveInstance.SetCrystalDragMode(value);
			}else if (CrystalFusionSlotDuplet.ActiveInstance != null && CrystalFusionSlotDuplet.ActiveInstance.gameObject.activeInHierarchy)
			{
				CrystalFusionSlotDuplet.ActiveInstance.SetCrystalDragMode(value);
			}
	}
	
	public void ShowUnitContext(CrystalSlotCard cSlotCard)
	{
		if (unitDragMode) return;
	}
	
	public void HideUnitContext()
	{				
		foreach (CrystalSlotCard card in ActiveCrystalSlotCards)
		{
			card.SetSelected(false);
		}		
	}
	
	public void show()
	{
		gameObject.SetActive(true);
		
		gameObject.transform.localPosition = TweenStartPos;
		// Slides in over 0.35 seconds from 5 units below the resting position.
		HOTween.To(gameObject.transform, 0.35f, new TweenParms().Prop("localPosition", TweenEndPos));
		
		BuildingMarker.ShowAll(false);
	}
	
	public void hide()
	{
		gameObject.SetActive(false);
		// Hiding also closes any open slotting or fusion window.
		hideAllWindows();
	}
	
	public bool isInUnitCrystalMode()
	{
		// True after SetupUnit, and before any Setup call, because only Setup stores a building.
		return (contextBuilding == null);
	}
	
	public void SetupUnit(Unit contextUnit)
	{
		fusionMode = false;
		this.contextUnit = contextUnit;
		this.contextBuilding = null;
		// Even for a unit, the deck lists the crystal reactor's inventory.
		this.building = GameState.Player.GetFirstBuildingByTypeID(BuildingTypes.CrystalReactor);
		
		transform.parent = PrefabLibrary.ActiveInstance.ParentGuiBottomRight;
		transform.localPosition = Vector3.zero;
		
		updateDecks();
		
		showSlottingWindowUnit();
	}
	
	public void Setup(Building contextBuilding, bool fusionMode = false)
	{
		this.fusionMode = fusionMode;
		this.contextUnit = null;
		this.contextBuilding = contextBuilding;
		this.building = GameState.Player.GetFirstBuildingByTypeID(BuildingTypes.CrystalReactor);
		
		transform.parent = PrefabLibrary.ActiveInstance.ParentGuiBottomRight;
		transform.localPosition = Vector3.zero;
		
		updateDecks();
		
		if (!fusionMode)
		{
			showSlottingWindow();
		}else{
			showFusionWindow();
		}
	}
	
	private void showFusionWindow()
	{
		if (WinCrystalFusion.ActiveInstance == null)
		{
			WinCrystalFusion.create();
		}	
		
		// Setup runs on every open, whether the fusion window was just created or reused.
		WinCrystalFusion.ActiveInstance.Setup();
		WinCrystalFusion.ActiveInstance.show();
	}
	
	private void hideAllWindows()
	{
		if (WinCrystalSlotting.ActiveInstance != null && WinCrystalSlotting.ActiveInstance.gameObject.activeInHierarchy)
		{
			WinCrystalSlotting.ActiveInstance.hide();
		}
		
		if (WinCrystalFusion.ActiveInstance != null && WinCrystalFusion.ActiveInstance.gameObject.activeInHierarchy)
		{
			WinCrystalFusion.ActiveInstance.hide();
		}
	}
	
	public void testFusionable(CrystalSlotCard crystalSlotCard)
	{
		// Returns at once outside fusion mode, so WinCrystalFusion need not exist then.
		if (!fusionMode)return;
		
		WinCrystalFusion.ActiveInstance.testFusionable(crystalSlotCard);
	}

	private void showSlottingWindow()
	{
		if (WinCrystalSlotting.ActiveInstance == null)
		{
			WinCrystalSlotting.create();
		}		
		
		WinCrystalSlotting.ActiveInstance.SetupBuilding(contextBuilding);
		WinCrystalSlotting.ActiveInstance.show();
	}
	
	private void showSlottingWindowUnit()
	{
		if (WinCrystalSlotting.ActiveInstance == null)
		{
			WinCrystalSlotting.create();
		}
		
		WinCrystalSlotting.ActiveInstance.SetupUnit(contextUnit);
		WinCrystalSlotting.ActiveInstance.show();
	}
	
	public void updateDecks()
	{
		// The scroll length is taken from ContentHeight only after the deck is rebuilt, so it
		// matches the new content.
		InventorySlotDeck.Setup(building, fusionMode);
		updateScrollAreas();
	}
	
	private void updateScrollAreas()
	{
		InventoryScroller.ContentLength = InventorySlotDeck.ContentHeight;
	}
	
	public void SetCrystalSlot(CrystalSlotCard slotCard, int targetBuildingID, int targetUnitID, int slotTargetPos, int status)
	{
		currentCrystalCard = slotCard;
	
		Crystal theCrystal = slotCard.crystal;	
		Debug.LogWarning("CLIENT WANTS crystal/unitid/buildingid/slotpos/status: " + theCrystal.GetInstanceName() + " / " + targetUnitID.ToString() + " / " +targetBuildingID.ToString() + " / " + slotTargetPos.ToString() + " / " + status.ToString());
		
		int crystalStackId = -1;
		int crystalId = -1;
		
		// A stack takes precedence: its crystal_ref is sent with crystalId -1, and a single
		// crystal sends its id with stack id -1. With neither, nothing is sent and the hourglass
		// never appears.
		if (theCrystal.StackDAO != null) {
			crystalStackId = theCrystal.StackDAO.crystal_ref;
		} else if (theCrystal.CrystalDAO != null) {
			crystalId = theCrystal.CrystalDAO.id;
		} else {
			Debug.LogError("The invalid crystal "+theCrystal.GetInstanceName()+" has been encountered! It will not be set! (Sam K.)");
			return;
		}

		// The hourglass stays up until the response arrives; the callback is registered before the
		// command is queued, so it is in place for the response.
		HourGlass.ActiveInstance.Activate(true);
		CommandProcessor.RegisterCallback(typeof(ClientCmdCrystalSetResp), CrystalBuildingSlotCallback, null);
		ServerCmdCrystalSet Cmd = new ServerCmdCrystalSet (crystalStackId, crystalId, targetUnitID, targetBuildingID, slotTargetPos, status);
		ServerQueue.PushToServer(Cmd);
				
	}
	
	private void CrystalBuildingSlotCallback(BaseClientCmd command, UnityEngine.Object parameter)
	{
		// One-shot handler: it hides the hourglass and deregisters itself first, so each request
		// is answered once and an error leaves no listener behind.
		HourGlass.ActiveInstance.Activate(false);
		CommandProcessor.DeregisterCallback(typeof(ClientCmdCrystalSetResp), CrystalBuildingSlotCallback);
		
		ClientCmdCrystalSetResp crystalSetCmd = (ClientCmdCrystalSetResp)command;
		
		if (crystalSetCmd.ErrorCode == (int)ErrorCode.NoError)
		{
			if (crystalSetCmd.crystal != null)
			{
				Debug.Log("SERVER RETURNS crystalid/unitid/buildingid/slotpos/status: " + crystalSetCmd.crystal.id + " / " + crystalSetCmd.crystal.unit_ref + " / " + crystalSetCmd.crystal.building_ref + " / " + crystalSetCmd.crystal.slot_pos +" / " + crystalSetCmd.crystal.status);
			}
			else
			{
				Debug.Log("SERVER RETURNS crystal_ref/amount: " + crystalSetCmd.crystalStack.crystal_ref + " / " + crystalSetCmd.crystalStack.amount);
			}	
			
			BuildingCrystalInventory invt = GameState.FetchPlayerBuildingCrystalInventory(building.ID);
			
			// A null crystal in a successful response means the server answered with a stack. The
			// crystal takes the stack data, the inventory grows for one item, and the crystal gets
			// the first stackable index for its template before being included. Otherwise the
			// crystal is excluded from the inventory and takes the single-crystal data.
			bool newStack = crystalSetCmd.crystal == null;
			Crystal theCrystal = currentCrystalCard.crystal;
		
			if (newStack)
			{
				theCrystal.SetData(crystalSetCmd.crystalStack);
				invt.GrowHeigthForOne(theCrystal);
				theCrystal.Item.SlotIndex = invt.FindFirstStackableIndex(theCrystal.Template);
				invt.Include(theCrystal);
			}
			else
			{
				invt.Exclude(theCrystal);
				theCrystal.SetData(crystalSetCmd.crystal);
			}		
			updateDecks();
			// Triplet slots and stats are refreshed only while a triplet is shown, which needs
			// WinCrystalSlotting.ActiveInstance.
			if (CrystalSlotTriplet.ActiveInstance != null && CrystalSlotTriplet.ActiveInstance.gameObject.activeInHierarchy)
			{
				CrystalSlotTriplet.ActiveInstance.UpdateSlots();
				WinCrystalSlotting.ActiveInstance.UpdateCrystalStats();
			}
			
			PlayerStats.ActiveInstance.UpdateResources();
			
			// Building context only: the building view and context panel refresh their crystal
			// state.
			if (contextBuilding != null && contextBuilding.View != null)
			{
				BuildingView bv = contextBuilding.View.GetComponent<BuildingView>();
				bv.UpdateStatus();
				BuildingContext.ActiveInstance.UpdateBuildingCrystalState();
			}
		}
		else
		{
			Message.show("error!", Message.AlertColor);
		}
	}
   	
	// remove destructor
	public void remove()
	{
		destroy();
	}
	
	public void destroy()
	{
		// Deactivating first hides the window and runs OnDisable at once, since Destroy takes
		// effect at the end of the frame.
		this.gameObject.SetActive(false);
		Destroy(this.gameObject);
	}
	
	public static WinCrystalInventory create()
	{
		Debug.Log("NEW WinCrystalinventory created!");
		// Awake on the new instance makes it ActiveInstance.
		WinCrystalInventory win = (WinCrystalInventory)Instantiate(PrefabLibrary.ActiveInstance.WinCrystalInventory);
		return win;
	}
	
	void OnEnable()
    {
		// World GUI stays hidden while the window is enabled and returns on disable; both also
		// clear card selection.
		GuiMain.HideWorldGui(true);
		HideUnitContext();
    }
	
	void OnDisable()
    {
		GuiMain.HideWorldGui(false);
		HideUnitContext();
    }
}
