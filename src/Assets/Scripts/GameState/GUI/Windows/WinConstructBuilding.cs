/*
 * Building shop window. It lists cards for buildings the player may construct now, followed by
 * locked cards for buildings that need a higher main reactor level. createCards asks shouldDisplay
 * about each template, appends shop categories 1 to 4 in turn (only category 1 sorted by energy
 * cost), then adds the locked ones sorted by required reactor level. While the window is enabled,
 * a marker shows the first unoccupied base slot. OnBuildingConstructed rebuilds the cards and
 * moves the marker. The eco and battle tabs tween the scroll position and are subscribed on enable
 * and removed on disable.
 */
using UnityEngine;
using Holoville.HOTween;

public class WinConstructBuilding : MonoBehaviour
{

    public BuildingCard BuildingCardPrefab;
    public Transform scrollContainer;
    public tk2dUIScrollableArea scrollArea;
    public tk2dUIItem tabEco;
    public tk2dUIItem tabBattle;
    public tk2dUIItem tabScience;
    public tk2dTextMesh WindowTitle;
    /// <summary>
    /// Indexed by ShopCategory - 1, so category 1 uses the first colour; it needs an entry for
    /// every category that gets a card.
    /// </summary>
    public Color[] CategoryColors;

    public float cardSpacing = 2.23f;
    public GameObject ConstructPositionMarker;
    public GameObject ConstructFX;
    /// <summary>
    /// Created lazily by the first MarkConstructPosition call and reused afterwards; hide and
    /// OnDisable only deactivate it.
    /// </summary>
    private GameObject constructMarker;

    private tk2dCamera cam2d;
    private Rect screenExtents;

    private System.Collections.Generic.List<BuildingCard> cards = new System.Collections.Generic.List<BuildingCard>();

    public System.Collections.Generic.List<BuildingCard> Cards
    {
        get { return cards; }
    }

    public static WinConstructBuilding ActiveInstance { get; private set; }

    /// <summary>
    /// Hides the buildings' own markers while the shop is open, and rebuilds the cards on every
    /// show.
    /// </summary>
    public void show()
    {
        gameObject.SetActive(true);
        BuildingMarker.ShowAll(false);
        createCards();
    }

    public void hide()
    {
        // Fading out and restoring building markers happen only if the window is active. The
        // construct marker is hidden in every case.
        if (gameObject.activeSelf)
        {
            gameObject.GetComponent<CompoundTk2dFader>().FadeOut();
            BuildingMarker.ShowAll(true);
        }

        if (constructMarker != null)
        {
            constructMarker.SetActive(false);
        }
    }

    private void Awake()
    {
        ActiveInstance = this;
        // deactivate的設計是為了解決tk2dUIScrollableArea 的初始化的問題.
        // tk2dUIScrollableArea.ContentLength 需要在 activate前初始化
        BuildingCardPrefab.gameObject.SetActive(false);
    }

    private void adjustScrollArea()
    {
        // Same layout as the other windows: shifted left by one screen width, with a visible
        // length of the screen width minus 1.2.
        scrollArea.transform.localPosition = new Vector3(cam2d.ScreenExtents.xMin - cam2d.ScreenExtents.xMax, scrollArea.transform.localPosition.y, scrollArea.transform.localPosition.z);
        scrollArea.VisibleAreaLength = -(cam2d.ScreenExtents.xMin) + cam2d.ScreenExtents.xMax - 1.2f;
    }

    /// <summary>
    /// Parents the window to the bottom-right anchor and builds cards; it does not activate the
    /// window.
    /// </summary>
    public void Setup(Building selection)
    {
        transform.parent = PrefabLibrary.ActiveInstance.ParentGuiBottomRight;
        transform.localPosition = Vector3.zero;
        createCards();
    }

    public void MarkConstructPosition(bool b)
    {
        // The marker shares its parent with BuildingMover's closest-unoccupied marker, so
        // BaseLayout.PositionFromIndex positions land in the same space.
        if (constructMarker == null)
        {
            constructMarker = Instantiate(PrefabLibrary.ActiveInstance.BuildingSelectionMarker) as GameObject;
            constructMarker.transform.parent = BuildingMover.ActiveInstance.ClosestUnoccupiedMarker.transform.parent;
        }

        // The marker is hidden first, so it ends up visible only when b is true and the layout
        // reports a free index; a negative index leaves it hidden.
        constructMarker.SetActive(false);

        if (b)
        {
            int index = GameState.PlayerBaseLayout.FindFirstUnoccupiedIndex();
            if (index >= 0)
            {
                constructMarker.transform.localPosition = BaseLayout.PositionFromIndex(index);
                constructMarker.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Scrolls back to the start and rebuilds, since counts and limits just changed. The marker is
    /// then re-placed because the slot it showed is now taken.
    /// </summary>
    public void OnBuildingConstructed(Building building)
    {
        scrollArea.Value = 0f;
        createCards();
        JJAbramsFlare.Create(building.View);
        MarkConstructPosition(true);
    }

    /// <summary>
    /// Returns 0 to hide a type, 1 to offer it, or a reactor level to show it as locked. lst holds
    /// pairs of reactor level (even index) and allowed amount (odd index).
    /// </summary>
    int shouldDisplay(int typeID)
    {
        if (typeID == BuildingTypes.KillerSatellite) return 0;
        if (typeID == BuildingTypes.TransformerID) return 0;
        if (typeID == BuildingTypes.ExplorationCenter) return 0;

        System.Collections.Generic.List<int> lst = TemplateDB.FindAllAmountsForBuildingType(typeID);
        int count = GameState.Player.CountBuildingsWithTypeID(typeID);

        int currentAmountReq=0;
        int nextAmountReq=0;
        // Walks the pairs whose amount exceeds the current count. Pairs at or below the reactor
        // level set currentAmountReq, with later ones overwriting; the first pair above the
        // reactor level sets nextAmountReq and stops. Example: lst [1,1,3,2,5,3], reactor level 3
        // and count 2 give current 0 and next 5, so the type shows locked at level 5; count 1
        // gives current 2 and falls through to 1.
        for (int i = 1; i < lst.Count;i = i + 2)
        {
            if( lst[i] > count && lst[i-1] <= GameState.Player.MainReactor.Template.Level)
            {
                currentAmountReq = lst[i];
            }
            else if( lst[i] > count && lst[i-1] > GameState.Player.MainReactor.Template.Level)
            {
                nextAmountReq = lst[i-1];
                break;
            }
        }

        // Also returns 0 when lst is empty or no higher level raises the limit, which hides the
        // type.
        if (count >= currentAmountReq) return nextAmountReq;

        Building alreadyhave = GameState.FindFirstPlayerBuildingOfType(typeID);
        if (alreadyhave != null)
        {

            // Hangar, Shipyard and SpaceCarrier are hidden once one exists, even if their amount
            // table would allow more.
            if (typeID == BuildingTypes.Hangar) return 0;
            if (typeID == BuildingTypes.Shipyard) return 0;
            if (typeID == BuildingTypes.SpaceCarrier) return 0;
        }
        return 1;
    }

    private void createCards()
    {
        // remove alle bestaande
        foreach (BuildingCard card in cards)
        {
            Destroy(card.gameObject);
        }

        cards.Clear();

        // Bereken en vul alle bestaande
        BuildingTemplate[] templates = TemplateDB.GetAllBuildings();

        var List=new System.Collections.Generic.List<BuildingTemplate>();
        var ListSecret=new System.Collections.Generic.List<BuildingTemplate>();
        float cardOffsetX = BuildingCardPrefab.transform.localPosition.x;

        foreach (BuildingTemplate t in templates)
        {
            if(t.ShopCategory==1 && shouldDisplay(t.TypeID) == 1) List.Add (t);
        }
        // Only category 1 is sorted by energy cost. Categories 2 to 4 are appended afterwards in
        // TemplateDB order.
        List.Sort(CompareEnergyCost);

        foreach (BuildingTemplate t in templates)
        {
            if(t.ShopCategory==2 && shouldDisplay(t.TypeID) == 1) List.Add (t);
        }

        foreach (BuildingTemplate t in templates)
        {
            if(t.ShopCategory==3 && shouldDisplay(t.TypeID) == 1) List.Add (t);
        }

        foreach (BuildingTemplate t in templates)
        {
            if(t.ShopCategory==4 && shouldDisplay(t.TypeID) == 1) List.Add (t);
        }

        foreach (BuildingTemplate t in templates)
        {
            // Any value above 1 marks a locked type. That level is written into the template's
            // MainReactorMinLevel, which the sort below uses and the card receives with the
            // template.
            int reqLevel = shouldDisplay(t.TypeID);
            if(reqLevel > 1)
            {
                t.MainReactorMinLevel = reqLevel;              
                ListSecret.Add(t);
            }
        }
        
        foreach (BuildingTemplate t in List)
        {
            GameObject prefab = PrefabDB.GetBuildingPrefab(t.TypeID, 1);
            // Only level-1 templates with a level-1 prefab get a card. ContentLength is kept equal
            // to the offset after the last card; with prefab x 0 and spacing 2.23, four cards give
            // 8.92.
            if ((prefab != null) && (t.Level == 1))
            {
                addCardFor(t, PrefabDB.GetBuildingPrefab(t.TypeID, 1), cardOffsetX);
                cardOffsetX += cardSpacing;
                scrollArea.ContentLength = cardOffsetX;
            }
        }

        ListSecret.Sort(CompareMainreactorLevel);
        foreach (BuildingTemplate t in ListSecret)
        {
            GameObject prefab = PrefabDB.GetBuildingPrefab(t.TypeID, 1);
            if ((prefab != null) && (t.Level == 1))
            {
                addCardFor(t, PrefabDB.GetBuildingPrefab(t.TypeID, 1), cardOffsetX,true);
                cardOffsetX += cardSpacing;
                scrollArea.ContentLength = cardOffsetX;
            }
        }
        
        // The tutorial is notified after every rebuild, including the one done on show.
        Tutorial.ActiveInstance.OnBuildingConstructedDone();
    }

    /// <summary>
    /// Ascending order by required main reactor level.
    /// </summary>
    static int CompareMainreactorLevel(BuildingTemplate c1, BuildingTemplate c2)
    {
        if (c1.MainReactorMinLevel == c2.MainReactorMinLevel) return 0;
        if (c1.MainReactorMinLevel > c2.MainReactorMinLevel) return 1;
        return -1;
    }

    /// <summary>
    /// Ascending order by energy cost.
    /// </summary>
    static int CompareEnergyCost(BuildingTemplate c1, BuildingTemplate c2)
    {
        if (c1.CostEnergy == c2.CostEnergy) return 0;
        if (c1.CostEnergy > c2.CostEnergy) return 1;
        return -1;
    }

    private void addCardFor(BuildingTemplate t, GameObject v, float offsetX,bool isSecret=false)
    {
        BuildingCard card = (BuildingCard)Object.Instantiate(BuildingCardPrefab);
        // Each card gets its own clone of the building prefab as its preview model, and its colour
        // comes from the template's shop category.
        card.Setup(t, (GameObject)Object.Instantiate(v), CategoryColors[t.ShopCategory - 1],isSecret);
        card.transform.parent = scrollContainer.transform;
        card.transform.localPosition = new Vector3(offsetX, BuildingCardPrefab.transform.localPosition.y, 0f);
        card.gameObject.SetActive(true);
        cards.Add(card);
    }

    public void remove()
    {
        destroy();
    }

    public void destroy()
    {
        // Deactivating first runs OnDisable at once, which removes the tab handlers and hides the
        // marker before the object is destroyed.
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    /// <summary>
    /// Instantiates a fresh window on every call; its Awake makes it the ActiveInstance.
    /// </summary>
    public static WinConstructBuilding create(Building selection)
    {
        WinConstructBuilding win = (WinConstructBuilding)Object.Instantiate(PrefabLibrary.ActiveInstance.WinConstructBuilding);
        win.Setup(selection);
        return win;
    }

    void Update()
    {
        if (screenExtents.size != cam2d.ScreenExtents.size)
        {
            screenExtents = cam2d.ScreenExtents;
            adjustScrollArea();
        }
    }

    private void scrolltoBattle()
    {
        HOTween.To(scrollArea, 1f, new TweenParms().Prop("Value", 1f));
    }

    private void scrolltoEco()
    {
        HOTween.To(scrollArea, 1f, new TweenParms().Prop("Value", 0f));
    }

    /// <summary>
    /// The tab handlers added here are removed in OnDisable, so repeated enabling does not stack
    /// duplicates.
    /// </summary>
    void OnEnable()
    {
        cam2d = tk2dCamera.Instance.GetComponent<tk2dCamera>();
        screenExtents = cam2d.ScreenExtents;
        adjustScrollArea();
        tabEco.OnClick += scrolltoEco;
        tabBattle.OnClick += scrolltoBattle;
        MarkConstructPosition(true);

    }

    void OnDisable()
    {
        tabEco.OnClick -= scrolltoEco;
        tabBattle.OnClick -= scrolltoBattle;

        if (constructMarker != null)
        {
            constructMarker.SetActive(false);
        }
    }
}
