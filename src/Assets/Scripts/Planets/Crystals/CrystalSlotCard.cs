/*
 * A pooled card showing one crystal, placed in the inventory deck grid, a triplet slot or a fusion
 * slot, and dragged between them. getFromCache and returnToCache recycle instances through one
 * static list. The Setup methods choose the sprite by color, scale it by level and position the
 * card. Pressing the info button schedules startDrag after a short delay, and a mostly vertical
 * pointer move abandons the drag. Otherwise the card moves under the GUI root and registers for
 * input, so Handle follows the pointer until release. concludeDrag then snaps the card back or
 * passes the drop to the inventory window.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;


public class CrystalSlotCard : InputHandlerBase
{
    public tk2dSlicedSprite SelectionBorder;

    public Crystal crystal;
    public tk2dSprite[] crystalSprites;
    public tk2dTextMesh levelText;
    public tk2dTextMesh stackCountText;

    public float SlotPixelSize = 120;
    public tk2dUIItem Infobutton;
    public Transform parentTransform;
    public BoxCollider clickcollider;
    /// <summary>
    /// Local position the card returns to on snapBack; every positioning method updates it.
    /// </summary>
    Vector3 deckPosition;
    Vector3 baseColliderSize;

    public int stackCount = 0;
    /// <summary>
    /// Set for faded cards in fusion mode; initDrag ignores presses while it is true.
    /// </summary>
    bool unmoveable = false;


    public CrystalSlotTriplet CrystalTriplet;
    public CrystalFusionSlotDuplet FusionDuplet;
    public bool isInFusionSlot=false;


    private float downTime = 0;
    private bool dragStarted = false;
    private Vector3 dragPosition;
    private Vector2 dragOffset;
    /// <summary>
    /// Seconds between the press and the startDrag check.
    /// </summary>
    private float DragDelay = 0.05f;
    private Vector3 pointerDownPosition = Vector3.zero;
    public float minCrystalScale = 0.4f;
    public float maxCrystalScale = 0.9f;
    public float levelScaleCap = 10.0f;

    /// <summary>
    /// One pool shared by every card. Cards enter it through returnToCache and are removed from it
    /// by getFromCache.
    /// </summary>
    static List<CrystalSlotCard> cachedCards = new List<CrystalSlotCard>();
    public static CrystalSlotCard getFromCache()
    {
        if (cachedCards.Count > 0)
        {
            CrystalSlotCard card = cachedCards[0];
            cachedCards.Remove(card);
            return card;
        }
        // When the pool is empty, a new card is instantiated from the library prefab.
        return Instantiate(PrefabLibrary.ActiveInstance.CrystalSlotCard);
    }

    void OnDestroy()
    {
    }

    public void returnToCache()
    {
        gameObject.SetActive(false);
        foreach(tk2dSprite s in crystalSprites)
        {
            Color col=s.color;
            // Restores full alpha, undoing the faded look that Setup gives locked fusion-mode
            // cards, so a reused card starts opaque.
            col.a=1;
            s.color=col;
        }
        // The Contains check keeps a card that is returned twice from being pooled twice.
        if (!cachedCards.Contains(this)) cachedCards.Add(this);
    }

    private void testFusionable()
    {

    }

    void OnEnable()
    {
        isInFusionSlot=false;
        SetSelected(false);
        // Handlers are added on enable and removed on disable, so pooled inactive cards ignore
        // presses.
        Infobutton.OnDown += initDrag;
        Infobutton.OnClick += cancelDrag;
        if (WinCrystalInventory.ActiveInstance != null)
            WinCrystalInventory.ActiveInstance.ActiveCrystalSlotCards.Add(this);
    }

    void OnDisable()
    {
        Infobutton.OnDown -= initDrag;
        Infobutton.OnClick -= cancelDrag;
        if (WinCrystalInventory.ActiveInstance != null)
            WinCrystalInventory.ActiveInstance.ActiveCrystalSlotCards.Remove(this);
        unmoveable = false;
    }

    /// <summary>
    /// OnEnable adds these handlers again if the card is later re-enabled.
    /// </summary>
    public void RemoveCollision()
    {
        Infobutton.OnDown-= initDrag;
        Infobutton.OnClick -= cancelDrag;

    }

    void Awake()
    {
        if (clickcollider != null)
        {
            baseColliderSize = clickcollider.size;
        }
    }

    public static void ClearCache()
    {
        cachedCards.Clear();
    }

    public void Setup(Crystal u, CrystalSlotDeck deck, int count, bool isInFusionSlot=false, bool fusionMode=false, int slotIndex=0)
    {
        foreach (tk2dSprite s in crystalSprites)
        {
            s.gameObject.SetActive(false);
        }
        this.isInFusionSlot=isInFusionSlot;
        gameObject.SetActive(true);
        crystal = u;
        CrystalTriplet = null;
        // Color value 1 selects the first sprite, so Color must be between 1 and
        // crystalSprites.Length.
        int gem=(int)u.Template.Color-1;
        crystalSprites[gem].gameObject.SetActive(true);        

        // In fusion mode, a deck card whose stack holds fewer than two copies is drawn at half
        // alpha, with dimmed text, and locked against dragging.
        if (fusionMode && !isInFusionSlot && count < 2)
        {
            Color col=crystalSprites[gem].color;
            col.a=0.5f;
            crystalSprites[gem].color=col;
            levelText.color = new Color(1f,1f,1f,0.25f);

            unmoveable = true;            
        }
        else
        {
            levelText.color = Color.white;
            unmoveable = false;
        }

        // Linear in level and capped at the maximum. With the defaults 0.4, 0.9 and 10, level 4
        // gives 0.4 + 0.5 * 0.4 = 0.6, and level 12 gives 1.0, clamped to 0.9.
        float scale = minCrystalScale + (maxCrystalScale - minCrystalScale) * (u.Template.Level / levelScaleCap);
        scale = Mathf.Min(scale,maxCrystalScale);
        crystalSprites [gem].scale = new Vector3 (scale,scale,scale);
                                              

        levelText.text = u.Template.Level.ToString();

        // With a null deck, PositionInSlot returns at once and the caller places the card.
        PositionInSlot(slotIndex, deck);

        stackCount = count;
        updateStackCount();
        
    }

    public void SetupSimplePreview(int level, int color)
    {
        foreach (tk2dSprite s in crystalSprites)
        {
            s.gameObject.SetActive(false);
        }
       
        gameObject.SetActive(true);
        // A preview with no crystal assigned; the stack text is cleared directly instead of
        // through updateStackCount.
        int gem=color-1;
        crystalSprites[gem].gameObject.SetActive(true);        
        
        levelText.color = Color.white;

        float scale = minCrystalScale + (maxCrystalScale - minCrystalScale) * (level / levelScaleCap);
        scale = Mathf.Min(scale,maxCrystalScale);
        crystalSprites [gem].scale = new Vector3 (scale,scale,scale);
                                              

        levelText.text = level.ToString();
        stackCountText.text=String.Empty;
        
    }

    public void SetupTriplet(Crystal u, CrystalSlotTriplet triplet)
    {
        foreach (tk2dSprite s in crystalSprites)
        {
            s.gameObject.SetActive(false);
        }
        gameObject.SetActive(true);
        crystal = u;
        int gem=(int)u.Template.Color-1;
        crystalSprites[gem].gameObject.SetActive(true);        

        float scale = minCrystalScale + (maxCrystalScale - minCrystalScale) * (u.Template.Level / levelScaleCap);
        scale = Mathf.Min(scale,maxCrystalScale);
        crystalSprites [gem].scale = new Vector3 (scale,scale,scale);

        levelText.text = u.Template.Level.ToString();
        levelText.color = Color.white;
        // The triplet slot comes from the crystal's inventory slot index, and a stack count of 1
        // is forced.
        PositionInTripletSlot(crystal.Item.SlotIndex, triplet);
        stackCount = 1;
    }

    public void PositionInTripletSlot(int slotPosition, CrystalSlotTriplet triplet)
    {
        // Modulo 3 wraps any index onto the triplet's three slots.
        Transform slot = triplet.slots[slotPosition % 3];
        transform.parent = slot;
        transform.localPosition = new Vector3(0, 0, -0.01f);
        parentTransform = slot;
        deckPosition = transform.localPosition;
        // Infobutton is told about its new parent after each reparent in this class.
        Infobutton.UpdateParent();
        CrystalTriplet = triplet;
        updateStackCount();
    }

    public void PositionInFusionSlot(int slotPosition, CrystalFusionSlotDuplet duplet)
    {
        // When this card already sits in a fusion slot, both fusion cards are cleared and this one
        // is recycled before its copy is made.
        if(isInFusionSlot)
        {
            duplet.DeleteCards();
            returnToCache();         
        }

        CrystalSlotCard newcard=CrystalSlotCard.getFromCache();
        // The fusion slot gets a fresh pooled copy with count 1. A deck card stays in the deck.
        newcard.Setup(crystal, null, 1 ,isInFusionSlot,false);

        newcard.isInFusionSlot=true;
        Transform slot = duplet.slots[slotPosition];
        newcard.transform.parent = slot;
        newcard.transform.localPosition = new Vector3(0, 0, -0.01f);
        newcard.parentTransform = slot;
        newcard.deckPosition = newcard.transform.localPosition;
        newcard.FusionDuplet=duplet;
        // PutCardInSlot may enable fusing or fill the other slot, so the card must be fully
        // positioned first.
        duplet.PutCardInSlot(newcard,slotPosition);
        newcard.Infobutton.UpdateParent();
    }
    
    private void updateStackCount()
    {
        
        // The count shows only for inventory crystals stacked more than once and not in a triplet.
        // For example, 3 shows as "3×".
        if (crystal.Status==CrystalStatus.Inventory && stackCount > 1 && CrystalTriplet==null)
        {
            stackCountText.text = stackCount.ToString()+"×";
        }
        else
        {
            stackCountText.text = string.Empty;
        }
    }

    public void PositionInSlot(int slotPosition, CrystalSlotDeck deck)
    {
        if (deck == null)
        {
            return;
        }
        transform.parent = deck.transform;
        int column = slotPosition % 3;
        int row = (slotPosition / 3);
        // Three columns, each SlotPixelSize / 100 world units wide. Slot 4 with 120 px gives
        // column 1, row 1, so the position is (1.2, -1.2, 0).
        transform.localPosition = new Vector3(column * SlotPixelSize / 100, -row * SlotPixelSize / 100, 0);
        parentTransform = deck.transform;
        deckPosition = transform.localPosition;
        Infobutton.UpdateParent();
    }

    private void initDrag()
    {
        if (!unmoveable)
        {
            pointerDownPosition = Input.mousePosition;
            // startDrag is invoked by name after DragDelay. A click before then reaches
            // cancelDrag, which cancels the pending invoke.
            Invoke("startDrag", DragDelay);            
        }
    }
    

    public override bool Handle(InputState inputState)
    {
        // Release of button 0 ends the drag; any other update moves the card to the pointer.
        if (inputState.ButtonUp(0))
        {
            Debug.Log("ButtonUp ");
            concludeDrag();
        }
        else
        {
            dragPosition = tk2dCamera.Instance.GetComponent<Camera>().ScreenToWorldPoint(inputState.PointerPosition);
            // z of -2 keeps the dragged card in front of the slots.
            dragPosition.z = -2;
            dragPosition.x += dragOffset.x;
            dragPosition.y += dragOffset.y;
            transform.localPosition = dragPosition;
        }
        return false;
    }

    void startDrag()
    {
        float movedDistanceX = Mathf.Abs(pointerDownPosition.x - Input.mousePosition.x);
        float movedDistanceY = Mathf.Abs(pointerDownPosition.y - Input.mousePosition.y);
        // A drag whose vertical movement is more than twice its horizontal movement is abandoned.
        // For example, 10 px across and 25 px up cancels, because 25 > 20.
        if (movedDistanceY > movedDistanceX * 2)
        {
            Debug.Log("CANCEL movedDistance" +movedDistanceX +"/" +movedDistanceY);
            return;
        }
        //tell the ui who's dragging a card. required to show deck.
        if (WinCrystalInventory.ActiveInstance != null)
        {
            WinCrystalInventory.ActiveInstance.MarkDragSlotPosition(crystal.Item.SlotIndex);
            WinCrystalInventory.ActiveInstance.SetDraggedCrystal(this);
            WinCrystalInventory.ActiveInstance.SetCrystalDragMode(true);
        }
        stackCountText.text = string.Empty;
        dragStarted = true;
        // Offsets the card by half a slot, up and to the left of the pointer: 120 px gives (-0.6,
        // 0.6).
        dragOffset = new Vector2(-SlotPixelSize / 200, SlotPixelSize / 200);
        // Moving the card under the GUI root lets it pass over other decks and slots.
        transform.parent = PrefabLibrary.ActiveInstance.ParentGui;
        InputManager.Register(this);
    }

    void concludeDrag()
    {
        InputManager.Deregister(this);
        // Drag mode is switched off 0.1 s later in delayedRelease, after the inventory window has
        // handled the drop below.
        Invoke("delayedRelease", 0.1f);
        if (WinCrystalInventory.ActiveInstance != null)
        {
            // If the window refuses the move, the card tweens back to its last deck position.
            if (!WinCrystalInventory.ActiveInstance.CanMoveUnit())
            {
                snapBack();
            }
            else
            {
                //call release callbacks
                WinCrystalInventory.ActiveInstance.awakeTriplet(false);
            }
        }
    }

    //I have this here to let the deck recognize we dropped a unit
    void delayedRelease()
    {
        if (WinCrystalInventory.ActiveInstance != null)
        {
            WinCrystalInventory.ActiveInstance.SetCrystalDragMode(false);
        }
        dragStarted = false;
    }

    public void snapToDeck(CrystalSlotDeck targetCrystalSlotDeck, int targetCrystalSlotPosition)
    {
        Debug.Log("snapToDeck");
        transform.parent = targetCrystalSlotDeck.transform;
        int column = targetCrystalSlotPosition % 3;
        // The row is taken modulo 9 before dividing, so positions wrap every nine slots. Position
        // 10 gives column 1, row 0, which is (1.2, 0) at 120 px.
        int row = (targetCrystalSlotPosition %9/ 3);
        deckPosition = new Vector3(column * SlotPixelSize / 100, -row * SlotPixelSize / 100, 0);
        updateStackCount();
        Infobutton.UpdateParent();
        HOTween.To(transform, 0.15f, new TweenParms().Prop("localPosition", deckPosition));
    }

    public void snapBack()
    {
        Debug.Log("snapBack");
        transform.parent = parentTransform;
        HOTween.To(transform, 0.15f, new TweenParms().Prop("localPosition", deckPosition));
        // Unlike concludeDrag, this does not check for null and needs an active inventory window.
        WinCrystalInventory.ActiveInstance.awakeTriplet(false);
        Infobutton.UpdateParent();
        updateStackCount();
    }

    private void cancelDrag()
    {
        // A click after a drag has begun is ignored. Before that, the pending startDrag is
        // cancelled.
        if (dragStarted)
        {
            return;
        }
        Debug.Log("cancelDrag");
        InputManager.Deregister(this);
        dragStarted = false;
        CancelInvoke();
    }

    void contextUnit()
    {
        // Does nothing while a unit is being dragged. Otherwise it deselects every active card
        // before selecting this one and showing its context.
        if (WinCrystalInventory.ActiveInstance.unitDragMode)
        {
            return;
        }
        foreach (CrystalSlotCard cc in WinCrystalInventory.ActiveInstance.ActiveCrystalSlotCards)
        {
            cc.SetSelected(false);
        }
        SetSelected(true);
        WinCrystalInventory.ActiveInstance.ShowUnitContext(this);
    }

    public void SetSelected(bool value)
    {
        // The border is deactivated for either value of the argument.
        SelectionBorder.gameObject.SetActive(false);
    }
}
