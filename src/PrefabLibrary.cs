using UnityEngine;

/// <summary>
/// This class exists so we have a finite list of everything we need for random
/// instantiations made by the game itself.
/// </summary>
public class PrefabLibrary : MonoBehaviour
{
    /// <summary>
    /// This is a reference to a scene container gameobject which serves as the root of the GUI. It
    /// is referenced by the GUI scripts when dynamically instantiating GUI windows.
    /// </summary>
    [Header("GUI")]
    public Transform ParentGui;

    public Transform ParentGuiWorld;

    public Transform ParentGuiTopRight;

    public Transform ParentGuiTopLeft;

    public Transform ParentGuiBottomRight;

    public Transform ParentGuiBottomCenter;

    public Transform ParentGuiCenter;

    /// <summary>
    /// The GUI window for displaying planet information.
    /// </summary>
    public PlanetIcon planetInfo;

    /// <summary>
    /// The prefab which is used to indicate the construction menu location.
    /// </summary>
    public BaseIcon baseIcon;

    /// <summary>
    /// The GUI element for displaying context relevant information and commands for
    /// a building. Only one instance should be created, which we then reuse every
    /// time the player selects a building.
    /// </summary>
    public BuildingContext BuildingContext;

    /// <summary>
    /// The GUI window for constructing buildings.
    /// </summary>
    public WinConstructBuilding WinConstructBuilding;

    /// <summary>
    /// The GUI window for constructing units.
    /// </summary>
    public WinConstructUnit WinConstructUnit;

    /// <summary>
    /// The GUI window for launching battles.
    /// </summary>
    public WinBattleUnits WinBattleUnits;

    /// <summary>
    /// The GUI window for upgrading buildings.
    /// </summary>
    public WinLevelupBuilding WinLevelupBuilding;

    /// <summary>
    /// The GUI window for upgrading Units.
    /// </summary>
    public WinLevelupUnit WinLevelupUnit;

    /// <summary>
    /// The GUI window for buying, selling, storing and repairing units
    /// </summary>
    public WinHangar WinHangar;

    public WinCrystalInventory WinCrystalInventory;

    public CrystalSlotCard CrystalSlotCard;

    /// <summary>
    /// A GUI element combining text with a bar, used to indicate percentual states for armor and health.
    /// </summary>
    public StatCombo StatCombo;

    /// <summary>
    /// A GUI element indicating numberic stats such as damage, or weight.
    /// </summary>
    public StatPrefab StatPrefab;

    /// <summary>
    /// A GUI element for displaying the damage bar on units, including translated names, stats and such.
    /// </summary>
    public UnitInfo UnitInfo;

    public WinInfoBuilding WinInfoBuilding;

    public WinTrafo WinTrafo;

    public WinResourceMissing WinResourceMissing;

    public WinResourceMissingNew WinResourceMissingNew;
	public WinPayment WinPayment;

    public BuildingMarker BuildingMarker;

    public WinCrystalSlotting WinCrystalSlotting;

    public WinCrystalFusion WinCrystalFusion;

    public WinReapBuilding WinReapBuilding;

    public WinAchievements WinAchievements;

    public WinBattleList WinBattleList;

    public ExplorationScreen ExplorationScreen;

    public GuiColors GuiColors;

    public BuildingRangeVisual AttackRangeMarker;

    public JJAbramsFlare JJAbramsFlare;

    public BehemothImpact BehemothImpact;



    [Header("World")]
    public GameObject BuildingSelectionMarker;

    public GameObject BuildingUnpoweredMarker;

    public GameObject BuildingTargetMarker;

    public GameObject BuildingLink;

    public Transform ObjectCache;

    [Header("Battle")]
    public ImpactFx ImpactFx;

    public BuildingFractureFx BuildingFractureFx;

    public Healthbar HealthBar;

    public BuildingDestoyFx BuildingDestoyFx;

    public WorldText WorldText;

    public HackerBeam HackerBeam;

    public MonkeyNaut MonkeyNautPrefab;

    /// <summary>
    /// Set in Awake. With several instances the last to wake wins, and reads made before any Awake
    /// see null.
    /// </summary>
    public static PrefabLibrary ActiveInstance { get; private set; }

    private void Awake()
    {
        ActiveInstance = this;
    }
}
