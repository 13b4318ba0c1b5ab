/*
 * Runs the two-slot drop target where crystals are placed for fusion. While a crystal is dragged,
 * Handle maps the pointer to the left or right slot next to this object. It rejects a slot that is
 * already taken, or one whose neighbour holds a crystal of another level or color, and lights the
 * matching marker. PutCardInSlot records a placed card and then either hands both crystals to the
 * fusion window or asks the inventory to fill the other slot. StartFuse spins the object until
 * StopFuse, and RevealResult shows the fused crystal before moveResultToInventory slides it out
 * and recycles it.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class CrystalFusionSlotDuplet : InputHandlerBase
{
    /// <summary>
    /// Slot the pointer currently targets: 0 is left, 1 is right, -1 means no valid slot. It is
    /// rewritten on every Handle call.
    /// </summary>
    public int slotTargetPos = -1;
    public Transform[] slots;
    public GameObject[] markers;

    /// <summary>
    /// Cards in the left (0) and right (1) slot, with null for an empty slot. The (slot + 1) % 2
    /// arithmetic elsewhere depends on there being exactly two entries.
    /// </summary>
    public CrystalSlotCard[] slottedCrystals = new CrystalSlotCard[2];
    private List<CrystalSlotCard> stageCards = new List<CrystalSlotCard>();
    private List<int> occupiedSlots = new List<int>();

    public GameObject RevealFlash;
    public ParticleSystem Sparkles;
    private Tweener fuseTweener;
    private CrystalSlotCard fuseResult;
   
    private static CrystalFusionSlotDuplet activeInstance;

    public override bool Handle(InputState inputState)
    {
        // The pointer is turned into world space and then made relative to this object, so the
        // slot test below works on local offsets.
        Vector3 worldPos = tk2dCamera.Instance.GetComponent<Camera>().ScreenToWorldPoint(inputState.PointerPosition);
        worldPos.x -= transform.position.x;
        worldPos.y -= transform.position.y;

        slotTargetPos = -1;
        // The hit area spans 1.2 units either side of centre and everything above 1.2 units below
        // it. For example, offset (-0.5, 0.3) picks slot 0, and (0.5, -2) leaves -1.
        if (Mathf.Abs(worldPos.x) < 1.2f && worldPos.y > -1.2f)
        {
            if (worldPos.x < 0)
            {
                slotTargetPos = 0;
            }
            else
            {
                slotTargetPos = 1;
            }

            if (slottedCrystals[slotTargetPos] != null)
            {
                Debug.Log("already occupied slot: " + slotTargetPos);
                slotTargetPos = -1;
            }
            else
            {
                // The other slot's index: 0 gives 1 and 1 gives 0.
                CrystalSlotCard otherCard = slottedCrystals[(slotTargetPos + 1) % 2];
                CrystalSlotCard draggedCrystal = WinCrystalInventory.ActiveInstance.draggedCrystal;
                if (otherCard != null)
                {
                    // A drop beside an existing card is accepted only when both level and color
                    // equal the dragged crystal's.
                    if (otherCard.crystal.Template.Level != draggedCrystal.crystal.Template.Level || otherCard.crystal.Template.Color != draggedCrystal.crystal.Template.Color)
                    {
                        Debug.Log("crystals not compatible");
                        slotTargetPos = -1;
                    }
                }
            }
        }

        // A value of -1 hides both markers.
        markSlot(slotTargetPos);
        
            

        return false;
    }

    public void StopFuse()
    {
        // Expects StartFuse to have run, so that fuseTweener is set. The rotation is then zeroed
        // so the object stops upright.
        fuseTweener.Kill();
        transform.localEulerAngles = Vector3.zero;
    }

    public void RevealResult(Crystal crystal)
    {
        // A pooled card with a stack count of 1 and no deck, so its position is set by hand below.
        fuseResult=CrystalSlotCard.getFromCache();
        fuseResult.Setup(crystal,null,1,false,false);
        fuseResult.transform.parent = transform;
        // Unhooks the press handlers so the result card cannot be dragged.
        fuseResult.RemoveCollision();
        fuseResult.transform.localPosition = new Vector3(-0.6f, 0.6f, -0.01f);
        RevealFlash.GetComponent<CompoundTk2dFader>().FadeOut();
        // Invoked by name after 0.5 s, so renaming moveResultToInventory would silently break the
        // reveal.
        Invoke("moveResultToInventory",0.5f);
        
    }

    public void moveResultToInventory()
    {
        Sparkles.gameObject.SetActive(false);
        Vector3 endPos = fuseResult.transform.localPosition;
        // Slides the card 4 units left over 0.5 s, and the tween's completion returns it to the
        // card pool.
        endPos.x -= 4;
        HOTween.To(fuseResult.transform, 0.5f, new TweenParms().Prop("localPosition", endPos).OnComplete(fuseResult.returnToCache));
        HourGlass.ActiveInstance.Activate(false);
    }
        

    public void StartFuse()
    {
        Vector3 endValues = transform.localEulerAngles;
        // Tweening z to 20000 degrees over 30 s gives about 55 turns, a steady spin until StopFuse
        // kills it.
        endValues.z = 20000;
        fuseTweener = HOTween.To(transform, 30, new TweenParms().Prop("localEulerAngles", endValues));
        Sparkles.gameObject.SetActive(true);
        RevealFlash.SetActive(true);
    }
    
    /// <summary>
    /// The passed card is not used; both slots are cleared and fusing is switched off.
    /// </summary>
    public void RemoveCard(CrystalSlotCard draggedCrystal)
    {

        ResetCards();
        WinCrystalFusion.ActiveInstance.setFusingEnabled(false);
        Soundman.ActiveInstance.PlayGui(Soundman.ActiveInstance.CrystalRemove,0.5f,1.5f);
    }
    public void ResetCards()
    {
        // Slotted crystals go back into the crystal inventory of the player's first crystal
        // reactor before their cards are recycled.
        Building b=GameState.Player.GetFirstBuildingByTypeID(BuildingTypes.CrystalReactor);
        BuildingCrystalInventory inv=GameState.FetchPlayerBuildingCrystalInventory(b.ID);
        foreach(CrystalSlotCard card in slottedCrystals)
        {
            if(card!=null)
            {
                inv.Include(card.crystal);
                card.returnToCache();
            }
        }
        slottedCrystals[0]=null;
        slottedCrystals[1]=null;
    }
    
    /// <summary>
    /// Unlike ResetCards, this only recycles the cards and does not give their crystals back to any
    /// inventory.
    /// </summary>
    public void DeleteCards()
    {
        foreach(CrystalSlotCard card in slottedCrystals)
        {
            if(card!=null)
            {
                card.returnToCache();
            }
        }
        slottedCrystals[0]=null;
        slottedCrystals[1]=null;
    }

    public void PutCardInSlot(CrystalSlotCard cc, int slot)
    {
        // The card is stored before the neighbour check, so the slot counts as occupied either
        // way.
        slottedCrystals[slot] = cc;
        int otherSlot = (slot + 1)%2;
        CrystalSlotCard otherCard = slottedCrystals[otherSlot];
        Soundman.ActiveInstance.PlayGui(Soundman.ActiveInstance.CrystalSlot,0.5f,1.5f);
        if (otherCard != null)
        {
            // Fusing is enabled when level or color matches.
            if (otherCard.crystal.Template.Level == cc.crystal.Template.Level || otherCard.crystal.Template.Color == cc.crystal.Template.Color)
            {
                WinCrystalFusion.ActiveInstance.setFuseCrystals(otherCard.crystal, cc.crystal);
                WinCrystalFusion.ActiveInstance.setFusingEnabled(true);
            }
        }
        else
        {
            // With the other slot empty, the inventory is asked to fill it, given this crystal's
            // template and the free slot index.
            WinCrystalInventory.ActiveInstance.FillSecondFusionSlot(cc.crystal.Template.TemplateID, otherSlot);
        }


    }


    private void markSlot(int index = -1)
    {
        // Lights at most one marker; any index other than 0 or 1 clears both.
        markers[0].SetActive(index == 0);
        markers[1].SetActive(index == 1);
    }


    public void SetCrystalDragMode(bool b)
    {
        // Registering makes Handle receive pointer updates; it is done only while a crystal is
        // being dragged.
        if (b)
        {
            Debug.Log("REG");
            InputManager.Register(this);
        }
        else
        {
            Debug.Log("DEREG");
            InputManager.Deregister(this);
        }
    }

    public void SetFusionMode()
    {
        gameObject.SetActive(true);
        // Pooled stage cards are hidden and recycled, then the slot bookkeeping lists are emptied.
        foreach (CrystalSlotCard card in stageCards)
        {
            card.gameObject.SetActive(false);
            card.returnToCache();
        }
        stageCards.Clear();
        occupiedSlots.Clear();
    }

    public static CrystalFusionSlotDuplet ActiveInstance
    {
        get{return activeInstance;}
    }


    void Awake()
    {
        stageCards.Clear();
    }

    void OnEnable()
    {
        // The most recently enabled duplet becomes ActiveInstance, and both markers start hidden.
        activeInstance = this;
        markSlot();
    }

    void OnDisable()
    {
        // Disabling returns any slotted crystals to the reactor inventory, so they are not lost
        // when the window closes.
        ResetCards();
    }

    void contextUnit()
    {
    }
}
