/*
 * Builds the scrollable crystal inventory grid for one building. Setup reads the building's
 * crystal inventory and recycles the cards shown before. It then sorts the crystals by level and
 * color, lays one pooled card per crystal into a three-column grid, and rebuilds the background
 * rows to fit. While a card is dragged, SetUnitDragMode registers the deck for input, so Handle
 * can keep track of whether the pointer lies over the drop area.
 */
using UnityEngine;
using System.Collections.Generic;

public class CrystalSlotDeck : InputHandlerBase
{
    public float ContentHeight;
    bool _isDropTarget = false;

    public Building building;
    public GameObject slotRowPrefab;
    public tk2dSlicedSprite deckBg;


    int deckIndex;
    float rowPixelHeight;

    List<CrystalSlotCard> stageCards = new List<CrystalSlotCard>();
    List<GameObject> slotRows = new List<GameObject>();

    public bool IsDropTarget()
    {
        return _isDropTarget;
    }


    public override bool Handle(InputState inputState)
    {
        Vector3 worldPos = tk2dCamera.Instance.GetComponent<Camera>().ScreenToWorldPoint(inputState.PointerPosition);
        // The drop test is measured from the inventory scroller's position, not from this deck's.
        Vector3 pos=WinCrystalInventory.ActiveInstance.InventoryScroller.transform.position;
        worldPos.x -= pos.x;
        worldPos.y -= pos.y;

        // The drop area runs from 0 to 3.5 units to the right and from 0 to 4.3 units down.
        _isDropTarget = (worldPos.x > 0 && worldPos.x < 3.5f && worldPos.y < 0 && worldPos.y > -4.3f);
        
        return false;
    }


    public void SetUnitDragMode(bool b)
    {
        if (b)
        {
            InputManager.Register(this);
        }
        else
        {
            InputManager.Deregister(this);
        }
    }

    public void Setup(Building building,bool fusionMode)
    {
        gameObject.SetActive(true);
        this.building = building;
        float rowsNeeded = 0;
        BuildingCrystalInventory inv= GameState.FetchPlayerBuildingCrystalInventory(building.ID);
        // If either fetch fails, Setup returns before recycling, so the cards shown earlier stay
        // on screen.
        if (inv == null)
        {
            Debug.LogWarning("Failed to fetch CRYSTALS inventory of building " + building.GetInstanceName() + "! Ignoring. (Dev T.)");
            return;
        }
        List<Crystal> cList=new List<Crystal>();
        bool success=inv.FetchFirstInSlotsFromLayout(cList);
        if(!success)
        {
            Debug.LogWarning("Failed to fetch CRYSTALS from the inventory of building " + building.GetInstanceName() + "! Ignoring. (Dev T.)");
            return;
        }
   

        

        //clean slate
        foreach (CrystalSlotCard card in stageCards)
        {
            card.returnToCache();
        }
        stageCards.Clear();
        
        // Grid order follows the sort, not the inventory slot order.
        cList.Sort(CompareCrystalLevel);

        int i = 0;
        foreach (Crystal c in cList)
        {
            CrystalSlotCard card = CrystalSlotCard.getFromCache();
            // The stack size at the crystal's inventory slot. Setup fades and locks a card when
            // this is below 2 in fusion mode.
            int cnt=inv.CountStackAtIndex(c.Item.SlotIndex);
            card.Setup(c, this, cnt, false,fusionMode, i);
            stageCards.Add(card);
            rowsNeeded+= 1;
            i += 1;
        }


        // One row per three crystals, rounded up, plus one spare. Seven crystals give 3 + 1 = 4
        // rows, and none give 1.
        int rowsNeededInt = Mathf.CeilToInt(rowsNeeded/3)+1;
        adjustGrid(rowsNeededInt);
    }

    /// <summary>
    /// Orders ascending by level, and by color within a level.
    /// </summary>
    private int CompareCrystalLevel(Crystal a, Crystal b)
    {
        if (a.Template.Level == b.Template.Level)
        {
            if (a.Template.Color > b.Template.Color)
            {
                return 1;
            }else if(a.Template.Color<b.Template.Color)
            {
                return -1;
            }
            return 0;
        }
        else if (a.Template.Level > b.Template.Level)
        {
            return 1;
        }
        return -1;
    }
    


    private void adjustGrid(int rowsNeeded)
    {
        ContentHeight = 0;

        GameObject slotRow;
        Vector3 nextPos = slotRowPrefab.gameObject.transform.localPosition;

        //clean slate
        foreach (GameObject g in slotRows)
        {
            // Old rows are destroyed rather than pooled before the new set is built.
            Destroy(g);
        }
        slotRows.Clear();


        while (rowsNeeded > 0)
        {
            slotRow = Instantiate(slotRowPrefab) as GameObject;
            slotRows.Add(slotRow);
            slotRow.transform.parent = slotRowPrefab.gameObject.transform.parent;
            slotRow.transform.localPosition = nextPos;
            // Each row sits one row height below the last, starting at the hidden template's
            // position.
            nextPos.y -= rowPixelHeight / 100;
            slotRow.SetActive(true);
            rowsNeeded -= 1;
            ContentHeight += rowPixelHeight / 100;
        }

        Vector2 dim = deckBg.dimensions;
        // Converts back to pixels: 4 rows at 120 px give a ContentHeight of 4.8 and a background
        // 480 high.
        dim.y = ContentHeight * 100;
        deckBg.dimensions = dim;
    }

    void Awake()
    {
        // Row height is taken from the card prefab's slot size, so the background rows match the
        // card grid spacing.
        rowPixelHeight = PrefabLibrary.ActiveInstance.CrystalSlotCard.SlotPixelSize;
        slotRowPrefab.gameObject.SetActive(false);
        stageCards.Clear();
    }

    void OnEnable()
    {
        
    }

    void OnDisable()
    {
    }

    void contextUnit()
    {
    }
}
