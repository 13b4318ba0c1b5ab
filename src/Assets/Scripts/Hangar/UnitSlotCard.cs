/*
 * A hangar card that shows one unit's 3D model in a 3x3 deck grid; the player can click it for a
 * context view or drag it to another deck. Setup builds and restyles the model, sizes the card to
 * the unit's slot count and places it in its cell. Pressing the info button schedules startDrag
 * after a short delay, and releasing the button before then cancels it. Once the drag starts, the
 * card registers with InputManager, so Handle moves and tilts it until a button-up calls
 * concludeDrag. WinHangar holds the shared drag mode, the dragged card and the list of active
 * cards.
 */
using UnityEngine;
using Holoville.HOTween;

public class UnitSlotCard : InputHandlerBase
{

	/// <summary>
	/// Positions divide pixel counts by 100, so with the default of 90 one slot spans 0.9 units;
	/// dividing by 200 gives half of that.
	/// </summary>
	public float SlotPixelSize = 90; //90px = 1unit in unity units
	public Transform modelHolder;
	public tk2dUIItem Infobutton;
	public tk2dSlicedSprite SelectionBorder;
	public Material UnitGuiMaterial;
	public Material UnitGuiColorMaterial;
	public Unit unit;
	public UnitSlotInfo unitInfo;
	public tk2dTextMesh DebugDPS;

	private GameObject unitView;
	private Vector3 dragRoll;
	private Vector3 dragPitch = Vector3.zero;
	private Vector3 deckPosition;
	public float slotWidth = 1;
	public float slotHeight = 1;
	public float maxDragRoll = 80;

	public UnitSlotDeck deck;


	private float Xspeed;
	private float Yspeed;

	UnitConditionVisuals dmgVisuals;


	//Infobutton handling
	private float DragDelay = 0.05f;
	private float downTime;
	private bool _dragStarted = false;
	private Vector3 pointerDownPosition = Vector3.zero;
	private Vector3 formerDragPosition = Vector3.zero;
	private Vector3 dragPosition;
	private Vector2 dragOffset;

	void Awake()
	{
		// Keeps the holder's starting rotation so that dragging only overwrites z; concludeDrag
		// later sets x to 270.
		dragRoll = modelHolder.transform.localEulerAngles;
	}

	public void Setup (Unit u, UnitSlotDeck deck){
		gameObject.SetActive (true);

		unit = u;
		unitView = (GameObject)Instantiate (PrefabDB.GetUnitPrefab (u.Template.TypeID, u.Template.Level));
		unitView.transform.parent = modelHolder;
		unitView.transform.localPosition = Vector3.zero;
		unitView.transform.localScale = Vector3.one;
		unitView.transform.localEulerAngles = Vector3.zero;

		LayerID.SetLayerForHierarchy (unitView, LayerID.Hud);

		MeshRenderer[] rnd = unitView.GetComponentsInChildren<MeshRenderer>();
		Material mat = UnitGuiMaterial;

		//if the unit is a color type, we assign the color material
		if (UnitTypes.IsGeneral (u.Template.TypeID))
			mat = UnitGuiColorMaterial;

		foreach (MeshRenderer r in rnd) {
			r.material = mat;
		}


		BoxCollider[] colliders = unitView.GetComponents<BoxCollider>();
		foreach (BoxCollider collider in colliders) {
			collider.enabled = false;
		}

		ParticleSystem[] particles = unitView.GetComponentsInChildren<ParticleSystem>(true);
		foreach (ParticleSystem particle in particles) {
			// Scales particle size and speed by the holder's x scale so the effects match the
			// scaled model.
			particle.startSize = particle.startSize * modelHolder.transform.localScale.x;
			particle.startSpeed = particle.startSpeed * modelHolder.transform.localScale.x;
		}
		dmgVisuals = unitView.GetComponent<UnitConditionVisuals>();

		if (dmgVisuals != null) {
			dmgVisuals.UpdateCondition(u.BattleState.HullIntegrity);
			dmgVisuals.SwitchOnEngines(false);
			dmgVisuals.switchOnTrails(false);
		}


		//fit 1 slot units into a 2 slot card, shrink 2 slot cards into 1 slot
		slotWidth = unit.Template.Slots;
		// Units larger than 3 slots are split over two rows: a 6-slot unit becomes 3 wide and 2
		// high, while a 2-slot unit stays 2 by 1.
		if (unit.Template.Slots >  3) {
			slotWidth /= 2f;
			slotHeight = 2f;
		}

		//we move the infrmontsprite accordingly
		modelHolder.transform.localPosition = new Vector3(((slotWidth)*SlotPixelSize/200),-((slotHeight)*SlotPixelSize/200), modelHolder.transform.localPosition.z);

		//we resize sprites accordingly
		SelectionBorder.dimensions = new Vector2(SlotPixelSize*slotWidth,SlotPixelSize*slotHeight);

		BoxCollider infoCollider = Infobutton.GetComponent<BoxCollider>();
		Vector3 colliderCenter = modelHolder.transform.localPosition;
		colliderCenter.z = infoCollider.center.z;
		infoCollider.center = colliderCenter;
		// The collider covers the whole card in units and is centred on the model holder, which
		// sits at half that extent.
		infoCollider.size = new Vector3(((slotWidth)*SlotPixelSize/100),((slotHeight)*SlotPixelSize/100),infoCollider.size.z);


		unitInfo.Setup (unit, Infobutton.GetComponent<BoxCollider>().size );
		// SlotIndex modulo 9 gives the cell within one 3x3 deck.
		PositionInSlot( unit.Item.SlotIndex % 9, deck );

		DebugDPS.gameObject.SetActive (false);
	}
	public void PositionInSlot (int slotPosition, UnitSlotDeck deck)
	{
		transform.parent = deck.transform;
		// Turns a cell index into the grid: slot 7 gives column 1 and row 2, which places the card
		// at (0.9, -1.8) with 90-pixel slots.
		int x = (slotPosition%3);
		int y = (slotPosition%9)/3;

		transform.localPosition = new Vector3((x*SlotPixelSize)/100,-(y*SlotPixelSize)/100,0);
		this.deck = deck;
		deckPosition = transform.localPosition;
	}
	public bool dragStarted {
		get {
			return _dragStarted;
		}
		set { 
			Debug.Log("dragstarted set to " + value);
			_dragStarted = value;
		}
	}

	//called via invoke after the infobutton was pressed to "activateDrag"
	private void initDrag () {
		WinHangar.ActiveInstance.HideUnitContext();
		// Records where the press began; contextUnit compares against it to tell a click from a
		// drag.
		pointerDownPosition = Input.mousePosition;
		// If the button is released before DragDelay runs out, onUp's cancelDrag removes this
		// pending call.
		Invoke ("startDrag", DragDelay);
	}

	public override bool Handle (InputState inputState) {
		if (inputState.ButtonUp (0)) {
			Debug.Log ("ButtonUp ");
			concludeDrag ();
		} else {
			dragPosition = tk2dCamera.Instance.GetComponent<Camera>().ScreenToWorldPoint (inputState.PointerPosition);

			// The card is held at z -2 while dragged and offset so that the pointer sits at its
			// centre rather than its top-left corner.
			dragPosition.z = -2;
			dragPosition.x += dragOffset.x;
			dragPosition.y += dragOffset.y;

			transform.localPosition = dragPosition;

			//motion is animated manually
			Xspeed = Xspeed + ((formerDragPosition.x - dragPosition.x)) * Time.deltaTime * 1500f;
			Xspeed = Xspeed * 0.95f;
			dragRoll.z = Xspeed;
			modelHolder.transform.localEulerAngles = dragRoll;

			// Pitch uses the opposite sign on vertical movement and is applied to the model itself
			// rather than to the holder.
			Yspeed = Yspeed - ((formerDragPosition.y - dragPosition.y)) * Time.deltaTime * 1500f;
			Yspeed = Yspeed * 0.95f;
			dragPitch.x = Yspeed;
			unitView.transform.localEulerAngles = dragPitch;
			formerDragPosition = dragPosition;
		}
		return false;
	}

	private void startDrag () {
		//set visited deck to target for glow
		WinHangar.ActiveInstance.MarkDragSlotPosition (deck, unit.Item.SlotIndex);

		dragStarted = true;

		SelectionBorder.gameObject.SetActive(false);
		unitInfo.gameObject.SetActive (false);


		// Half a card in units; for a 2x1 card with 90-pixel slots this is (-0.9, 0.45).
		dragOffset = new Vector2 (-SlotPixelSize / 200*slotWidth, SlotPixelSize / 200*slotHeight);

		// Reparents the card to the GUI root so it can leave its deck while being dragged.
		transform.parent = PrefabLibrary.ActiveInstance.ParentGui;
		WinHangar.ActiveInstance.SetUnitDragMode(true);
		WinHangar.ActiveInstance.SetDraggedUnit (this);
		// From here Handle receives input until concludeDrag deregisters the card.
		InputManager.Register (this, 0);

		if (dmgVisuals != null) {
			dmgVisuals.SwitchOnEngines(true);
		}
	}
	private void concludeDrag () {
		Debug.Log ("concludeDrag");
		dragRoll.z =0f;
		dragRoll.x = 270f;
		dragPitch.x = 0f;

		Xspeed = Yspeed = 0f;
		modelHolder.transform.localEulerAngles = dragRoll;
		unitView.transform.localEulerAngles = dragPitch;
		InputManager.Deregister (this, 0);

		// If WinHangar refuses the move, the card tweens back to its stored deck position;
		// otherwise it stays wherever a deck's snapToDeck puts it.
		if (!WinHangar.ActiveInstance.CanMoveUnit())
			snapBack ();

		if (dmgVisuals != null) {
			dmgVisuals.SwitchOnEngines(false);
		}

		delayedRelease ();
	}

	private void delayedRelease () {
		WinHangar.ActiveInstance.SetUnitDragMode(false);
		dragStarted = false;
		unitInfo.gameObject.SetActive (true);
	}

	//called by the unitSlotDeck if the card was dropped over it. The deck then tries to add the card
	public void snapToDeck (UnitSlotDeck targetUnitSlotDeck, int targetUnitSlotPosition) {
		Debug.Log ("snapToDeck building: " + targetUnitSlotDeck.building.Template.Name);

		transform.parent = targetUnitSlotDeck.transform;
		int x = (targetUnitSlotPosition%3);
		int y = (targetUnitSlotPosition%9)/3;

		// Uses the same grid maths as PositionInSlot, then tweens to that position over 0.15
		// seconds.
		deckPosition = new Vector3((x*SlotPixelSize)/100,-(y*SlotPixelSize)/100,0);
		unitInfo.gameObject.SetActive (true);
		Infobutton.UpdateParent ();

		HOTween.To (transform, 0.15f, new TweenParms().Prop("localPosition", deckPosition));
	}
	public void snapBack() {
		unitInfo.gameObject.SetActive (true);

		transform.parent = deck.transform;
		HOTween.To (transform, 0.15f, new TweenParms().Prop("localPosition", deckPosition));
	}

	private void cancelDrag () {
		// Once startDrag has run, the release is handled by Handle's ButtonUp branch instead.
		if (dragStarted) {
			Debug.Log("dragStarted, no do!");
		} else {
			Debug.Log("cancelDrag");

			dragStarted = false;
			CancelInvoke ();
		}
	}

	private void onDown()
	{
		initDrag ();
	}
	private void onUp()
	{
		cancelDrag ();
	}
	private void onRelease()
	{
	}
	private void onClick()
	{
		contextUnit ();
	}
	//internal on/off switches
	private void OnEnable() {
		SetSelected (false);
		Infobutton.OnClick += onClick;
		Infobutton.OnDown += onDown;
		Infobutton.OnUp += onUp;

		// Adds the card to the hangar's shared list so contextUnit can clear the selection on
		// every card.
		WinHangar.ActiveInstance.ActiveUnitSlotCards.Add (this);
	}

	private void OnDisable() {
		Infobutton.OnClick -= onClick;
		Infobutton.OnDown -= onDown;
		Infobutton.OnUp -= onUp;
		
		WinHangar.ActiveInstance.ActiveUnitSlotCards.Remove (this);
	}
	private void contextUnit () {
		if (WinHangar.ActiveInstance.unitDragMode)
			return; 

		float movedX = Mathf.Abs (pointerDownPosition.x-Input.mousePosition.x);
		float movedY = Mathf.Abs (pointerDownPosition.y - Input.mousePosition.y);
		Debug.Log ("moved: " + (movedX+movedY) + ", scrn: " + Screen.height/20);

		// A press counts as a click only if the pointer moved at most a twentieth of the screen
		// height in integer pixels, for example 54 on a 1080-pixel screen.
		if (movedX+movedY > (Screen.height/20)) {
			return;
		}

		foreach (UnitSlotCard d in WinHangar.ActiveInstance.ActiveUnitSlotCards)
			d.SetSelected (false);

		SetSelected (true);

		WinHangar.ActiveInstance.ShowUnitContext (this);
	}

	public void SetSelected (bool value) {
		SelectionBorder.gameObject.SetActive (value);
	}
}
