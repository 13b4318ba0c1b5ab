using UnityEngine;

public sealed class BuildingTypes : MonoBehaviour
{
    /// <summary>
    /// Cacheable.
    /// </summary>
    public static BuildingTypes ActiveInstance { get; private set; }

    /// <summary>
    /// Returns the ID of the main reactor building type. The main reactor it like the base where
    /// the user can find lots of stuff, like the armory (for boosts) or your crystal reactor (for
    /// unit / weapon crystals) or even some mini games.
    /// </summary>
    public static int MainReactor
    {
        get { return ActiveInstance.mainReactorID; }
    }

    /// <summary>
    /// Returns the ID of the banana greenhouse building type. The banana greenhouse generates the
    /// the player's banana resource.
    /// </summary>
    public static int BananaGreenhouse
    {
        get { return ActiveInstance.bananaGreenhouseID; }
    }

    /// <summary>
    /// Returns the ID of the iron mine building type. The iron mine generates the player's
    /// iron resource.
    /// </summary>
    public static int IronMine
    {
        get { return ActiveInstance.ironMineID; }
    }

    /// <summary>
    /// Returns the ID of the oxygen converter building type. The oxygen converter generates the
    /// player's gas/oxygen resource.
    /// </summary>
    public static int OxygenConverter
    {
        get { return ActiveInstance.oxygenConverterID; }
    }

    /// <summary>
    /// Returns the ID of the banana storage building type. The banana storage increases the total
    /// banana storage capacity of the player.
    /// </summary>
    public static int BananaStorage
    {
        get { return ActiveInstance.bananaStorageID; }
    }

    /// <summary>
    /// Returns the ID of the iron storage building type. The iron storage increases the total
    /// iron storage capacity of the player.
    /// </summary>
    public static int IronStorage
    {
        get { return ActiveInstance.ironStorageID; }
    }

    /// <summary>
    /// Returns the ID of the oxygen tank building type. The oxygen tank increases the total
    /// oxygen storage capacity of the player.
    /// </summary>
    public static int OxygenTank
    {
        get { return ActiveInstance.oxygenTankID; }
    }

    /// <summary>
    /// Returns the ID of the shipyard building type. The shipyard is used for building units.
    /// </summary>
    public static int Shipyard
    {
        get { return ActiveInstance.shipyardID; }
    }

    /// <summary>
    /// Returns the ID of the hangar building type. The hangar is used for shortterm unit storage.
    /// </summary>
    public static int Hangar
    {
        get { return ActiveInstance.hangarID; }
    }

    /// <summary>
    /// Returns the ID of the space carrier building type. The space carrier is used for long term
    /// unit storage. Unlike the hangar it has a limited mobility.
    /// </summary>
    public static int SpaceCarrier
    {
        get { return ActiveInstance.spaceCarrierID; }
    }

    /// <summary>
    /// Returns the ID of the think tank building type. The thinkk tank increases the level limiit
    /// for the base.
    /// </summary>
    public static int ThinkTank
    {
        get { return ActiveInstance.thinkTankID; }
    }
    
    /// <summary>
    /// Returns the ID of the shield emitter building type. The shield emitter can peel away damage
    /// from attacks for military buildings.
    /// </summary>
    public static int ShieldEmitter
    {
        get { return ActiveInstance.shieldEmitterID; }
    }

    /// <summary>
    /// Returns the ID of the laser defense building type. The laser defense is a useful
    /// ranged weapons system with decent damage.
    /// </summary>
    public static int LaserDefnese
    {
        get { return ActiveInstance.laserDefenseID; }
    }

    /// <summary>
    /// Returns the ID of the missile launcher building type. The missile launcher is a versatile
    /// ranged weapons system that scales higher with enhancement than laser cannons.
    /// </summary>
    public static int MissileLauncher
    {
        get { return ActiveInstance.missileLauncherID; }
    }

    /// <summary>
    /// Returns the ID of the mine thrower building type. The mine thrower is an offensive type
    /// of defense.
    /// </summary>
    public static int MineThrower
    {
        get { return ActiveInstance.mineThrowerID; }
    }

    /// <summary>
    /// Returns the ID of the ion cannon.
    /// </summary>
    public static int IonCannon
    {
        get { return ActiveInstance.ionCannonID; }
    }
    
    /// <summary>
    /// Returns the ID of the hacking tower.
    /// </summary>
    public static int HackingTower
    {
        get { return ActiveInstance.hackingTowerID; }
    }

    /// <summary>
    /// Returns the ID of the construction center building type.
    /// </summary>
    public static int ConstructionCenter
    {
        get { return ActiveInstance.constructionCenterID; }
    }

    /// <summary>
    /// Returns the ID of the crystal reactor building type. The crystal reactor is used for
    /// forging and managing crystals for people, units, and weapons.
    /// </summary>
    public static int CrystalReactor
    {
        get { return ActiveInstance.crystalReactorID; }
    }

    /// <summary>
    /// Returns the ID of the exploration center building type. The exploration center is used for
    /// managing/reseting star charts.
    /// </summary>
    public static int ExplorationCenter
    {
        get { return ActiveInstance.explorationCenterID; }
    }

    /// <summary>
    /// Returns the ID of the killer satellite.
    /// </summary>
    public static int KillerSatellite 
    { 
        get { return ActiveInstance.killerSatelliteID; } 
    }

    /// <summary>
    /// Returns the ID of the monolith building.
    /// </summary>
    public static int MonolithID 
    { 
        get { return ActiveInstance.monolithID; } 
    }

    /// <summary>
    /// Returns the ID of the transfomer building.
    /// </summary>
    public static int TransformerID 
    { 
        get { return ActiveInstance.transformerID; } 
    }

    [SerializeField]
    [Header("Base")]
    private int mainReactorID = 1;

    [Header("Resource generation")]
    [SerializeField]
    private int bananaGreenhouseID = 10;

    [SerializeField]
    private int ironMineID = 11;

    [SerializeField]
    private int oxygenConverterID = 12;

    [Header("Resource storage")]
    [SerializeField]
    private int bananaStorageID = 20;

    [SerializeField]
    private int ironStorageID = 21;

    [SerializeField]
    private int oxygenTankID = 22;

    [Header("Army")]
    [SerializeField]
    private int shipyardID = 30;

    [SerializeField]
    private int hangarID = 31;

    [SerializeField]
    private int spaceCarrierID = 32;

    [SerializeField]
    private int thinkTankID = 33;

    [Header("Defense")]
    [SerializeField]
    private int shieldEmitterID = 40;

    [SerializeField]
    private int laserDefenseID = 41;

    [SerializeField]
    private int missileLauncherID = 42;

    [SerializeField]
    private int mineThrowerID = 43;

    [SerializeField]
    private int ionCannonID = 45;

    [SerializeField]
    private int hackingTowerID = 46;

    [Header("Construction")]
    [SerializeField]
    private int constructionCenterID = 50;

    [Header("Enhancement")]
    [SerializeField]
    private int crystalReactorID = 60;

    [Header("Exploration")]
    [SerializeField]
    private int explorationCenterID = 70;

    [Header("Specials")]
    [SerializeField]
    private int killerSatelliteID = 80;

    [SerializeField]
    private int monolithID = 81;

    [SerializeField]
    private int transformerID = 82;

    void Awake()
    {
        ActiveInstance = this;
    }
}
