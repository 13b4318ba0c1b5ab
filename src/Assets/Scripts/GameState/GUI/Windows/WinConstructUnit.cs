/*
 * Unit shop window. It lists a buy card for each level-1 unit template that has a prefab and
 * passes isAllowed, ordered by energy cost. show rebuilds the cards before activating the window.
 * While enabled, building markers are hidden and the eco and battle tabs tween the scroll
 * position. create instantiates a new window on each call and parents it under the bottom-right
 * anchor; Awake records the newest one as ActiveInstance.
 */
using UnityEngine;
using Holoville.HOTween;

public class WinConstructUnit : MonoBehaviour
{
    public UnitBuyCard UnitCardPrefab;
    public Transform scrollContainer;
    public tk2dUIScrollableArea scrollArea;
    public tk2dUIItem tabEco;
    public tk2dUIItem tabBattle;
    public tk2dUIItem tabScience;
    public tk2dTextMesh WindowTitle;

    public float cardSpacing = 3f;

    private tk2dCamera cam2d;
    private Rect screenExtents;

    private System.Collections.Generic.List<UnitBuyCard> cards = new System.Collections.Generic.List<UnitBuyCard>();
    public System.Collections.Generic.List<UnitBuyCard> Cards
    {
        get { return cards; }
    }

    public void show()
    {
        // Cards and ContentLength are set up before activation, matching the scroll area's need
        // described in Awake.
        createCards();
        gameObject.SetActive(true);
    }

    public void hide()
    {

        // Fades out only when the window is active, so calling hide on a hidden window does
        // nothing.
        if (gameObject.activeSelf)
        {
            gameObject.GetComponent<CompoundTk2dFader>().FadeOut();
        }
    }

    private void Awake()
    {
        activeInstance = this;
        // deactivate的設計是為了解決tk2dUIScrollableArea 的初始化的問題.
        // tk2dUIScrollableArea.ContentLength 需要在 activate前初始化
        UnitCardPrefab.gameObject.SetActive(false);
    }

    private void adjustScrollArea()
    {
        scrollArea.transform.localPosition = new Vector3(cam2d.ScreenExtents.xMin - cam2d.ScreenExtents.xMax, scrollArea.transform.localPosition.y, scrollArea.transform.localPosition.z);
        scrollArea.VisibleAreaLength = -(cam2d.ScreenExtents.xMin) + cam2d.ScreenExtents.xMax - 1.2f;
    }

    public void Setup()
    {
        transform.parent = PrefabLibrary.ActiveInstance.ParentGuiBottomRight;
        transform.localPosition = Vector3.zero;
    }

    static WinConstructUnit activeInstance;
    public static WinConstructUnit ActiveInstance
    {
        get { return activeInstance; }
    }

    /// <summary>
    /// Type IDs above 9 are never offered. A general type is offered only while the player owns no
    /// unit of that type.
    /// </summary>
    bool isAllowed(UnitTemplate template)
    {
        if (template.TypeID > 9) return false;

        if (UnitTypes.IsGeneral(template.TypeID)) 
        {
            Unit general = GameState.Player.FindFirstUnitOfType(template.TypeID);
            if (general != null) return false;
        }

        return true;
    }

    public void createCards()
    {
        foreach (UnitBuyCard card in cards)
        {
            Destroy(card.gameObject);
        }
        cards.Clear();
        
        UnitTemplate[] templates = TemplateDB.GetAllUnits();

        float cardOffsetX = UnitCardPrefab.transform.localPosition.x;
        
        // Sorts templates by ascending CostEnergy, which sets the left-to-right card order.
        System.Array.Sort(templates,   
              delegate(UnitTemplate a, UnitTemplate b) 
              {   
                    return a.CostEnergy.CompareTo(b.CostEnergy);    
              }   
            );
        foreach (UnitTemplate t in templates)
        {
            GameObject prefab = PrefabDB.GetUnitPrefab(t.TypeID, 1);
            // The prefab check, the level-1 check and isAllowed must all pass. ContentLength then
            // follows the offset after the last card.
            if ((prefab != null) && (t.Level == 1) && isAllowed(t))
            {
                addCardFor(t, PrefabDB.GetUnitPrefab(t.TypeID, 1), cardOffsetX);
                cardOffsetX += cardSpacing;
                scrollArea.ContentLength = cardOffsetX;
            }
        }

    }

    private void addCardFor(UnitTemplate t, GameObject v, float offsetX)
    {
        UnitBuyCard card = (UnitBuyCard)Object.Instantiate(UnitCardPrefab);
        card.Setup(t, (GameObject)Object.Instantiate(v));
        card.transform.parent = scrollContainer.transform;
        // Keeps the prefab's y and z so every card sits on the same line.
        card.transform.localPosition = new Vector3(offsetX, UnitCardPrefab.transform.localPosition.y, UnitCardPrefab.transform.localPosition.z);
        card.gameObject.SetActive(true);
        cards.Add(card);
    }

    public void remove()
    {
        destroy();
    }

    public void destroy()
    {
        // Deactivating before Destroy runs OnDisable immediately, which removes the tab handlers
        // and restores building markers.
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    public static WinConstructUnit create()
    {
        Debug.LogWarning("creating NEW WinConstructUnit");
        WinConstructUnit win = (WinConstructUnit)Object.Instantiate(PrefabLibrary.ActiveInstance.WinConstructUnit);
        win.Setup();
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
    /// The handlers and marker state set here are undone in OnDisable, keeping subscriptions
    /// balanced.
    /// </summary>
    void OnEnable()
    {
        cam2d = tk2dCamera.Instance.GetComponent<tk2dCamera>();
        screenExtents = cam2d.ScreenExtents;
        adjustScrollArea();
        tabEco.OnClick += scrolltoEco;
        tabBattle.OnClick += scrolltoBattle;

        BuildingMarker.ShowAll(false);

    }

    void OnDisable()
    {
        tabEco.OnClick -= scrolltoEco;
        tabBattle.OnClick -= scrolltoBattle;

        BuildingMarker.ShowAll(true);
    }
}
