/*
 * Drives a three-slot crystal socket view for one building or unit. Setup reloads that owner's
 * slotted crystals from GameState, shows one cached CrystalSlotCard per crystal, and records which
 * slot positions are taken. While a crystal is being dragged, SetCrystalDragMode registers the
 * object with InputManager. Handle then maps the pointer to a free slot index in slotTargetPos and
 * highlights the matching marker. Turning drag mode off deregisters the object and clears the
 * markers.
 */
using UnityEngine;


public class CrystalSlotTriplet : InputHandlerBase
{
    private bool dragMode = false;

    public Building building;
    public Unit unit;

    public Transform[] slots;
    public GameObject[] markers;

    public int slotTargetPos = -1;

    /// <summary>
    /// Holds the slot_pos values of the loaded crystals; Handle uses it to reject slots that are
    /// already filled.
    /// </summary>
    private System.Collections.Generic.List<int> occupiedSlots = new System.Collections.Generic.List<int>();
    public System.Collections.Generic.List<Crystal> slottedCrystals = new System.Collections.Generic.List<Crystal>();
    private System.Collections.Generic.List<CrystalSlotCard> stageCards = new System.Collections.Generic.List<CrystalSlotCard>();

    public static CrystalSlotTriplet ActiveInstance
    {
        get;
        private set;
    }

    void Awake()
    {
        stageCards.Clear();
    }

    void OnEnable()
    {
        // The most recently enabled instance becomes ActiveInstance.
        ActiveInstance = this;
        markSlot();
    }

    void OnDisable()
    {
    }

    public override bool Handle(InputState inputState)
    {
        // The pointer is converted into tk2d world space and then made relative to this object, so
        // the hit regions below are offsets from the triplet's centre.
        Vector3 pos = tk2dCamera.Instance.GetComponent<Camera>().ScreenToWorldPoint(inputState.PointerPosition);

        pos.x -= this.transform.position.x;
        pos.y -= this.transform.position.y;

        // The result is -1 unless a region matches: slot 0 lies above the centre within 0.7 either
        // side; otherwise slot 1 (left) or slot 2 (right) lies within 1.2 sideways and above -1.2.
        // E.g. offset (0.9, 0.5) misses slot 0 and lands on slot 2.
        this.slotTargetPos = -1;

        // direct hit on the triplets:
        if (pos.y > 0 && Mathf.Abs(pos.x) < 0.7f)
        {
            slotTargetPos = 0;
        }
        else if (Mathf.Abs(pos.x) < 1.2f && pos.y > -1.2f)
        {
            if (pos.x < 0)
            {
                slotTargetPos = 1;
            }
            else
            {
                slotTargetPos = 2;
            }
        }

        // invalid position decision -> cancel:
        if (this.occupiedSlots.IndexOf(slotTargetPos) > -1)
        {
            // A filled slot is not a valid drop target, so the choice falls back to -1.
            slotTargetPos = -1;
        }

        // only mark the target slot when crystal is dragging:
        if (this.dragMode)
        {
            markSlot(slotTargetPos);
        }
        // Returning false reports the input as not handled by this object.
        return false;
    }

    public void SetCrystalDragMode(bool b)
    {
        dragMode = b;
        if (b)
        {
            // Registered only for the duration of a drag, with 0 as the second argument.
            InputManager.Register(this, 0);
        }
        else
        {
            InputManager.Deregister(this, 0);
            // Called with no index, which clears all three highlights when the drag ends.
            markSlot();
        }
    }

    public void markSlot(int index = -1)
    {
        // An index of -1 or anything outside 0 to 2 hides all markers; the array must hold at
        // least three entries.
        this.markers[0].SetActive( index == 0 );
        this.markers[1].SetActive( index == 1 );
        this.markers[2].SetActive( index == 2 );
    }

    public void SetFusionMode()
    {
        this.gameObject.SetActive( true );

        // cleaning:
        foreach (CrystalSlotCard card in stageCards)
        {
            // Each staged card is hidden and returned to the shared card cache before the lists
            // are reset.
            card.gameObject.SetActive(false);
            card.returnToCache();
        }
        this.stageCards.Clear();
        this.occupiedSlots.Clear();
    }

    public void Setup(Building building, Unit unit)
    {
        this.gameObject.SetActive( true );

        this.building = building;
        this.unit = unit;

        // cleaning:
        foreach (CrystalSlotCard card in this.stageCards)
        {
            card.gameObject.SetActive(false);
            card.returnToCache();
        }
        this.stageCards.Clear();
        this.occupiedSlots.Clear();

        // getting all slotted crystals:
        if (building != null)
        {
            // A building takes precedence; when building is null, unit must be non-null. The
            // slottedCrystals list is refilled in place.
            GameState.FindSlottedPlayerBuildingCrystals(this.building.ID, this.slottedCrystals);
        }
        else
        {
            GameState.FindSlottedPlayerUnitCrystals(this.unit.DAO.id, this.slottedCrystals);
            Debug.Log("found unit crystals");
        }

        if (this.slottedCrystals.Count == 0)
        {
            return;
        }

        foreach (Crystal crystal in this.slottedCrystals)
        {
            CrystalSlotCard card = CrystalSlotCard.getFromCache();
            card.SetupTriplet(crystal, this);

            this.stageCards.Add( card );

            // Every loaded crystal marks its slot position as occupied, so Handle will not offer
            // it.
            this.occupiedSlots.Add( crystal.CrystalDAO.slot_pos );
        }
    }

    public void UpdateSlots()
    {
		// Rebuilds the cards and occupied slots from the stored building and unit.
		this.Setup( this.building, this.unit );
    }

    private void contextUnit()
    {
    }
}
