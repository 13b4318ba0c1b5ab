/*
 * Shows a horizontal, scrolling row of battle cards, one for each living unit on the player's
 * space carrier, and sends those units into battle one launch at a time. Setup (reached through
 * create) builds the cards in deck-slot order and shows the window. LaunchUnit moves a card into
 * the opponent GUI's card column and hands off to LaunchUnitAttack, which flies the unit's view to
 * the battle grid. After the flight time, startUnitAttack passes the unit to BattleManager. cards
 * holds waiting cards, inBattlecards holds launched ones updated every frame, and attackUnits
 * queues units between launch and landing.
 */
using UnityEngine;
using Holoville.HOTween;

public class WinBattleUnits : MonoBehaviour
{
    public UnitBattleCard UnitCardPrefab;
    public UnityEngine.Transform scrollContainer;
    public tk2dUIScrollableArea scrollArea;
    
    /// <summary>
    /// Horizontal gap between card slots. It is also the amount ContentLength shrinks by per
    /// launch, and half of it is the column step for launched cards.
    /// </summary>
    public float cardSpacing=3f;
    
    private tk2dCamera cam2d;
    private Rect       screenExtents;

    /// <summary>
    /// Counts units launched but not yet in battle: LaunchUnitAttack adds one and startUnitAttack
    /// removes one when it dequeues a unit. OnEnable and OnDisable reset it to zero.
    /// </summary>
    public static int ShipsDescending;
    private UnitBattleCard currentLaunchCard;
    
    private System.Collections.Generic.List<UnityEngine.GameObject> cards = new System.Collections.Generic.List<UnityEngine.GameObject>();
    public System.Collections.Generic.List<UnityEngine.GameObject> Cards {
        get { return cards; }
    }

    private System.Collections.Generic.List<UnitBattleCard> inBattlecards = new System.Collections.Generic.List<UnitBattleCard>();
    /// <summary>
    /// Local position, inside the opponent's battle card container, for the next launched card;
    /// show resets it to the origin.
    /// </summary>
    private Vector3 leftCardPos = Vector3.zero;
    private Vector3 battleScale = new Vector3(0.5f, 0.5f, 0.5f);
    
    /// <summary>
    /// Clones the prefab and places it at offsetX, keeping the prefab's own y and z. The prefab is
    /// deactivated in Awake, so the clone must be activated explicitly.
    /// </summary>
    private GameObject addCardFor(Unit t,float offsetX)
    {
        UnitBattleCard card = (UnitBattleCard) Object.Instantiate(UnitCardPrefab);
        card.Setup(t);
        card.transform.parent = scrollContainer.transform;
        card.transform.localPosition = new Vector3(offsetX, UnitCardPrefab.transform.localPosition.y, UnitCardPrefab.transform.localPosition.z);
        card.gameObject.SetActive(true);
        return card.gameObject;
    }
    
    public void show()
    {
        gameObject.SetActive(true);
        leftCardPos = Vector3.zero;
    }
    
    /// <summary>
    /// Destroys both waiting and launched cards and empties both lists, so the next createCards
    /// starts from nothing.
    /// </summary>
    public void hide() 
    {
        gameObject.SetActive(false);
        foreach (GameObject card in cards)
        {
            Destroy(card);
        }
        cards.Clear();
        foreach (UnitBattleCard card in inBattlecards)
        {
            Destroy(card.gameObject);
        }
        inBattlecards.Clear();
    }
    
    /// <summary>
    /// FIFO queue of launched units. startUnitAttack always takes index 0, so units enter battle in
    /// launch order, one per scheduled call.
    /// </summary>
    private System.Collections.Generic.List<Unit> attackUnits = new System.Collections.Generic.List<Unit>();
    
    private void Awake()
    {
        activeInstance = this;
        // deactiv的設計是為了解決tk2dUIScrollableArea 的初始化的問題.
        // tk2dUIScrollableArea.ContentLength 需要在 activate前初始化
        UnitCardPrefab.gameObject.SetActive(false);
    }
    
    private void adjustScrollArea()
    {
        // Moves the scroll area left by one screen width and makes its visible length the screen
        // width minus a 0.7 margin. Example: extents xMin -5 and xMax 5 give x = -10 and a visible
        // length of 9.3.
        scrollArea.transform.localPosition = new Vector3(cam2d.ScreenExtents.xMin - cam2d.ScreenExtents.xMax,scrollArea.transform.localPosition.y, scrollArea.transform.localPosition.z);
        scrollArea.VisibleAreaLength = -(cam2d.ScreenExtents.xMin) + cam2d.ScreenExtents.xMax - 0.7f;
    }
    
    public void Setup()
    {
        // Parents the window to the bottom-right GUI anchor. Cards are built before show activates
        // the window.
        transform.parent = PrefabLibrary.ActiveInstance.ParentGuiBottomRight;
        transform.localPosition = Vector3.zero;
        createCards();
        show();
    }
    
    private static WinBattleUnits activeInstance=null;
    public static WinBattleUnits ActiveInstance {
        get { return activeInstance; }
    }
    
    void Update()
    {
        foreach (UnitBattleCard card in inBattlecards)
        {
            card.UpdateDuringBattle();
        }

        // The layout is redone only when the screen size actually changes, not every frame.
        if(screenExtents.size != cam2d.ScreenExtents.size)
        {
            screenExtents = cam2d.ScreenExtents;
            adjustScrollArea();
        }
    }

    public void LaunchUnit(UnitBattleCard unitBattleCard)
    {
        currentLaunchCard = unitBattleCard;
        currentLaunchCard.transform.parent = BattleUi.ActiveInstance.OpponentGui.BattleCardContainer.transform;
        // The card goes to the current slot, then the next slot drops by 0.265. Once y falls below
        // -2.65, the next card starts a new column half a card spacing to the right, back at y 0.
        Vector3 targetPos = leftCardPos;
        leftCardPos.y -= 0.265f;
        if (leftCardPos.y < -2.65f)
        {
            leftCardPos.x += cardSpacing * 0.5f;
            leftCardPos.y = 0f;
        }
        // Slides the card to its slot and shrinks it to half size over 0.25 s.
        HOTween.To(unitBattleCard.transform, 0.25f, new TweenParms().Prop("localPosition", targetPos).Prop("localScale", battleScale));
        LaunchUnitAttack();
    }

    public void LaunchUnitAttack()
    {
        // Depends on currentLaunchCard having been set by LaunchUnit. Every card after the
        // launched one slides left by one spacing to close the gap.
        int launchIndex = cards.IndexOf(currentLaunchCard.gameObject);
        foreach (GameObject card in cards)
        {
            if (cards.IndexOf(card) > launchIndex)
            {
                Vector3 pos = card.transform.localPosition;
                pos.x -= cardSpacing;
                HOTween.To(card.transform, 0.15f, new TweenParms().Prop("localPosition", pos).Ease(EaseType.EaseInCubic));
            }
        }

        Unit unit = currentLaunchCard.Unit;
        cards.Remove(currentLaunchCard.gameObject);
        inBattlecards.Add(currentLaunchCard);
        // The card leaves the waiting row, so the scrollable length loses one slot.
        scrollArea.ContentLength -= cardSpacing;

        // The unit's view is created on first launch from its template's type and level prefab,
        // and is left inactive for UnitLauncher to take over.
        if (unit.View == null)
        {
            UnitTemplate template = unit.Template;
            unit.View = (GameObject)Object.Instantiate(PrefabDB.GetUnitPrefab(template.TypeID, template.Level));
            unit.View.name = unit.GetInstanceName();
            unit.View.SetActive(false);
        }

        BattleGrid.IncludeAttacker(unit);
        attackUnits.Add(unit);

        float flightTime = 2f;
        Vector3 target = BattleGrid.GetAttackPosition();
        target.y += unit.AttackHeight;
        float timeScale = 1f;
        Vector3 flatten = new Vector3(1f, 0f, 1f);
        // Measures the horizontal-plane angle (y zeroed) between the attack position's local
        // offset and the direction from the grid to the camera. The angle is negated when the
        // attack position is on the right half of the screen, so its sign tells the launcher which
        // side the unit flies from.
        float angle = Vector3.Angle(Vector3.Scale(BattleGrid.ActiveInstance.AttackPosition.transform.localPosition, flatten), Vector3.Scale(Camera.main.transform.position - BattleGrid.ActiveInstance.transform.position, flatten));
        if (Camera.main.WorldToScreenPoint(BattleGrid.ActiveInstance.AttackPosition.transform.position).x > Screen.width / 2)
        {
            angle = -angle;
        }
        UnitLauncher.LaunchUnit(unit.View, target, flightTime * timeScale, angle, 20f, false);
        ShipsDescending++;
        // Uses the same delay as the flight, so the unit enters battle when it lands; each launch
        // schedules exactly one call.
        Invoke("startUnitAttack", flightTime * timeScale);
    }

    private void startUnitAttack()
    {
        // The guard matters because OnEnable clears the queue while earlier Invoke calls may still
        // be pending.
        if (attackUnits.Count > 0)
        {
            Unit unit = attackUnits[0];
            attackUnits.Remove(unit);
            BattleManager.EnterBattle(unit);
            Healthbar.CreateForBattleUnit(unit);
            ShipsDescending--;
        }

        // With no waiting cards left, every unit has been launched and the grid's attack position
        // marker is hidden.
        if (cards.Count == 0)
        {
            BattleGrid.HidePosition();
        }
    }

    /// <summary>
    /// Orders units by ascending DAO.slot_pos; equal slots compare as 0.
    /// </summary>
    private int sortOnDeckslot(Unit u1, Unit u2)
    {
        if (u1.DAO.slot_pos == u2.DAO.slot_pos) return 0;
        if (u1.DAO.slot_pos > u2.DAO.slot_pos) return 1;
        return -1;
    }

    /// <summary>
    /// Only units with hitpoints above zero get a card. ContentLength ends at the offset after the
    /// last card. Example: prefab x 0, spacing 3 and three living units place cards at 0, 3 and 6,
    /// giving ContentLength 9.
    /// </summary>
    private void createCards()
    {
        cards.Clear();
        BuildingUnitInventory inventory = GameState.FetchPlayerBuildingUnitInventory(GameState.Player.SpaceCarrier.ID);
        System.Collections.Generic.List<Unit> units = new System.Collections.Generic.List<Unit>();
        inventory.CopyUnitsTo(units);
        units.Sort(sortOnDeckslot);

        float cardOffsetX = UnitCardPrefab.transform.localPosition.x;
        foreach (Unit unit in units)
        {
            if (unit.DAO.hitpoints > 0)
            {
                cards.Add(addCardFor(unit, cardOffsetX));
                cardOffsetX += cardSpacing;
            }
        }
        scrollArea.ContentLength = cardOffsetX;
    }
    
    /// <summary>
    /// Instantiates from the PrefabLibrary only when no instance exists; Awake sets activeInstance
    /// during Instantiate. Setup then runs on every call.
    /// </summary>
    public static void create()
    {
        if (activeInstance == null)
        {
            Debug.LogWarning("creating NEW WinConstructUnit");
            activeInstance = (WinBattleUnits) Object.Instantiate(PrefabLibrary.ActiveInstance.WinBattleUnits);
        }
        activeInstance.Setup();
    }
    
    
    /// <summary>
    /// Tweens the scroll position to its end (1) over one second; scrolltoEco tweens it back to the
    /// start (0).
    /// </summary>
    private void scrolltoBattle()
    {
        HOTween.To(scrollArea, 1f, new TweenParms().Prop("Value", 1f));
    }    
        
    private void scrolltoEco()
    {
        HOTween.To(scrollArea, 1f, new TweenParms().Prop("Value", 0f));
    }
    
    /// <summary>
    /// Fetches the tk2d camera and lays out the scroll area before the first Update compares sizes.
    /// It also drops any units still queued from an earlier battle.
    /// </summary>
    void OnEnable()
    {
        ShipsDescending = 0;
        cam2d = tk2dCamera.Instance.GetComponent<tk2dCamera>();
        screenExtents = cam2d.ScreenExtents;
        adjustScrollArea();
        
        attackUnits.Clear();
    }
    
    void OnDisable()
    {
        ShipsDescending = 0;
    }
}
