/*
 * Runs the crystal-mining scan screen on the home planet. show zooms the camera into exploration
 * mode and, after the transition, onZoomDone places random resource locations on the planet's
 * upper surface and starts scanning. Each LateUpdate while scanning, the point of the surface
 * facing the camera is scored against those locations. That score drives heat, tint, gauge and the
 * send-probe button. Sending a probe spends a mining and flies the Miner; OnProbeReturned collects
 * the crystal and places new locations. hide undoes the view changes and deactivates the screen.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plain data record for one resource spot, with the position in the planet surface's local space.
/// </summary>
public class EplorationResourceLocation
{
    public float quality;
    public float radius;
    public int resourceType;
    public Vector3 position;

    public void Setup(Vector3 position, int resourceType, float quality, float radius)
    {
        this.position = position;
        this.resourceType = resourceType;
        this.quality = quality;
        this.radius = radius;
    }
}

public class ExplorationScreen : MonoBehaviour
{
    public tk2dTextMesh MiningCounter;

    public BaseAnimator QualityRotator;
    public tk2dTextMesh QualityText;
    public tk2dUIItem CloseButton;
    public tk2dBaseSprite[] QualityTintables;

    public tk2dUIProgressBar QualityGauge;


    public GameObject MiningFX;
    public GameObject ScanDescription;
    
    [Header("Balancing")]
    public float SweetspotThreshold = 0.98f;
    public float MaxResourceRadius = 20f;
    public float MinResourceRadius = 1f;

    public float MaxResourceQuality = 1f;
    public float MinResourceQuality = 0.1f;

    public int NumPremiumPositions = 1;
    public int NumBananaPositions = 1;
    public int NumOxyPositions = 1;
    public int NumIronPositions = 1;

    public Transform SurfaceHitPoint;
    public MeshFilter PlanetSurface;
    public GameObject debugPosition;

    public GameObject Grid;
    public GameObject DigPositionMarker;
    public GameObject CenterMarker;
    public tk2dTextMesh DigPositionMarkerText;

    public bool ShowDebugPositions = false;

    public HeatMapParticle HeatParticle;

    [Header("Buy New Probes")]
    public tk2dUIItem ButtonBuyProbes;
    public tk2dTextMesh BuyProbesLabel;
    public tk2dTextMesh BuyProbesCost;

    [Header("Send Probe")]
    public tk2dUIItem ButtonSendProbe;
    public tk2dTextMesh SendProbesLabel;

    [Header("CrystalMiner")]
    public CrystalMiner Miner;



    /// <summary>
    /// Mesh-local vertices of the planet surface with y above 0, used as candidate resource spots.
    /// </summary>
    private List<Vector3> SurfaceVertices = new List<Vector3>();
    private List<GameObject> debugPositions = new List<GameObject>();
    private List<EplorationResourceLocation> ResourcePositions = new List<EplorationResourceLocation>();

    private Vector3 tweenStartPos;
    private Vector3 tweenTargetPos;

    private DistanceCamera distanceCamera;

    private bool scanningActive = false;
    private Vector2 customCam;

    private Vector2 currentSpot;
    private float bestOxyChance = 0;
    private float bestBananaChance = 0;


    public static ExplorationScreen ActiveInstance
    {
        get;
        private set;
    }

    void Awake()
    {
        // Parenting the hit point to the surface makes its localPosition share the vertices'
        // space, which updateChances compares against.
        this.SurfaceHitPoint.parent = this.PlanetSurface.transform;
        this.HeatParticle.gameObject.SetActive(false);
        ExplorationScreen.ActiveInstance = this;

        // The screen starts hidden and is activated through create and show.
        this.gameObject.SetActive(false);

        this.distanceCamera = Camera.main.GetComponent<DistanceCamera>();

        foreach ( Vector3 vert in this.PlanetSurface.mesh.vertices )
        {
            if ( vert.y > 0.0f )
            {
                this.SurfaceVertices.Add( vert );
            }
        }


        // The probe set size is substituted for the [AMOUNT] placeholder in the localized label.
        this.BuyProbesLabel.text = StringDB.Get(368).Replace( "[AMOUNT]", GameConfiguration.CrystalMiningSetSize.ToString() );
        this.BuyProbesCost.text = GameConfiguration.CrystalMiningSetCost.ToString();
        this.SendProbesLabel.text = StringDB.Get(369);
    }

    public void show()
    {
        BuildingMarker.ShowAll( false );

        BuildingContext.ActiveInstance.remove();

        distanceCamera.SwitchToCamMode(HomeBase.PlayerHomeBase.HomePlanet.transform, distanceCamera.ModeExploration, 0f, 0f, false, false);

        GuiMain.ActiveInstance.showMainMenu( false );

        this.CloseButton.gameObject.SetActive( true );

        this.gameObject.SetActive( true );



        this.DigPositionMarker.transform.parent = this.PlanetSurface.transform;
        this.DigPositionMarker.transform.localPosition = Vector3.zero;

        this.DigPositionMarker.SetActive( false );

        this.ButtonSendProbe.gameObject.SetActive( false );
        this.ButtonBuyProbes.gameObject.SetActive( false );

        this.SetScanningActive( false );

        this.CenterMarker.SetActive( false );

        HomeBase.PlayerHomeBase.HomePlanet.FreezePlanetRotation( true );

        // Resource setup and scanning wait until the camera transition has finished.
        Invoke( "onZoomDone", this.distanceCamera.ModeExploration.TransitionDuration );
    }

    public void onZoomDone()
    {
        this.SetupResourcePositions();

        this.Miner.Initialize();

        this.UpdateMiningQuantity();

        // Scanning only starts if probes remain; otherwise the buy button shown by
        // UpdateMiningQuantity is the way forward.
        this.SetScanningActive(CrystalMining.ActiveInstance.RemainingMinings > 0);

        Soundman.ActiveInstance.setBattleLoop( true );

    }

    private void SetScanningActive(bool b)
    {
        // The scanningActive flag gates the per-frame hit-point placement and scoring in
        // LateUpdate.
        this.CenterMarker.SetActive(b);
        this.HeatParticle.gameObject.SetActive(b);
        this.scanningActive = b;
        this.Miner.Show(b);

        this.ScanDescription.SetActive(b);

    }

    public void hide()
    {
        // Cancels a pending onZoomDone so that closing mid-zoom does not restart scanning on a
        // hidden screen.
        CancelInvoke( "onZoomDone" );
        this.Miner.Show(false);
        SetScanningActive(false);
        // Deactivating the object triggers OnDisable, which unhooks the button handlers.
        setInactive();

        this.CloseButton.gameObject.SetActive( false );

        WorldViewManager.ActiveInstance.FocusOnBase( HomeBase.PlayerHomeBase );

        GuiMain.ActiveInstance.showMainMenu( true );

        foreach ( GameObject debugPosition in this.debugPositions )
        {
            GameObject.Destroy( debugPosition );
        }

        this.debugPositions.Clear();

        this.DigPositionMarker.SetActive( false );

        HomeBase.PlayerHomeBase.HomePlanet.FreezePlanetRotation( false );

        Soundman.ActiveInstance.setBattleLoop( false );

    }

    public void setInactive()
    {
        this.gameObject.SetActive( false );
    }


    private void createDebugPos(Vector3 pos)
    {
        if (this.ShowDebugPositions)
        {

            GameObject go = Instantiate(this.debugPosition) as GameObject;

            go.transform.parent = this.PlanetSurface.transform;
            go.transform.localPosition = pos;

            go.SetActive( true );

            this.debugPositions.Add( go );

        }
    }



    public void SetupResourcePositions()
    {
        // Scores are recomputed from scratch each time new locations are placed.
        this.ResourcePositions.Clear();
        this.bestOxyChance = 0;
        this.bestBananaChance = 0;


        EplorationResourceLocation loc;
        float q;
        float r;

        //Premium Banana
        for ( int i = 0; i < this.NumBananaPositions ; i++ )
        {
            loc = new EplorationResourceLocation();

            q = Random.Range(this.MinResourceQuality, this.MaxResourceQuality);
            // Lower quality gives a wider radius; e.g. with MinResourceRadius 1, q 0.5 gives r =
            // 1/0.25 = 4 and q 0.1 gives 100.
            r = this.MinResourceRadius / (q*q);

            // Requires at least one upper-surface vertex; an empty list makes Random.Range return
            // 0 and the indexing throw.
            loc.Setup(this.SurfaceVertices[Random.Range(0, this.SurfaceVertices.Count)], (int)Currencies.Banana, q, r );
            this.ResourcePositions.Add( loc );


            this.createDebugPos( loc.position );
        }

        Debug.Log("### NumPositions = " + this.ResourcePositions.Count );
    }

    void LateUpdate()
    {
        if ( this.scanningActive )
        {
            Vector3 pos = this.PlanetSurface.transform.position;
            // The hit point moves from the planet centre up to 1520 units toward the camera, i.e.
            // onto the side facing the viewer.
            pos = Vector3.MoveTowards(pos,this.distanceCamera.transform.position,1520f);
            this.SurfaceHitPoint.transform.position = pos;
            this.SurfaceHitPoint.transform.LookAt( this.distanceCamera.transform.position );

            updateChances();
        }
    }

    private void allowSendProbe(bool value)
    {
        if (value)
        {
            // The button appears only when the score qualifies and a mining remains.
            this.ButtonSendProbe.gameObject.SetActive(CrystalMining.ActiveInstance.RemainingMinings > 0);
        }
        else
        {
            this.ButtonSendProbe.gameObject.SetActive(false);
        }
    }

    private void updateChances()
    {
        float rBanana = 0f;
        float rOxy = 0f;
        float rPremium = 0f;
        float rIron = 0f;
        float maxR = 0f;

        float result = 0;


        foreach ( EplorationResourceLocation loc in this.ResourcePositions )
        {
            // Both positions are in planet-surface local space, so rotating the planet does not
            // skew the distance.
            float r = Vector3.Distance( loc.position, this.SurfaceHitPoint.transform.localPosition );

            maxR = Mathf.Max(maxR, r);
            
            // Each location adds quality*(1 - r/radius), which turns negative beyond its radius;
            // e.g. q 0.5, radius 4, r 1 adds 0.375, while r 8 adds -0.5.
            rBanana += loc.quality * ( 1f - ( r / loc.radius ) );
            
            result = rBanana;


            // The UI is updated inside the loop from the running sum, so the values left after the
            // last location are the ones that stick.
            this.HeatParticle.SetHeat( rBanana );


            this.QualityRotator.ObjZRotationPerSecond = 720f * rBanana;

            foreach ( tk2dBaseSprite sprite in this.QualityTintables )
            {
                sprite.color = this.HeatParticle.currentColor;
            }

            // A single location can pass SweetspotThreshold only when its quality exceeds it; with
            // q 1 and radius 1, that needs r below 0.02.
            allowSendProbe( rBanana > this.SweetspotThreshold );

        }

        // If there are no locations, this shows 0.
        this.QualityText.text = result.ToString();
        this.QualityGauge.Value = result;
        

    }

    public static void create()
    {
        ActiveInstance.show();
    }

    private void onCloseButtonClicked()
    {
        this.hide();
    }

    public void UpdateMiningQuantity()
    {
		this.MiningCounter.text = CrystalMining.ActiveInstance.RemainingMinings.ToString();
        // Buying is offered only when no minings remain.
        this.ButtonBuyProbes.gameObject.SetActive(CrystalMining.ActiveInstance.RemainingMinings < 1);
    }

    public void DisplayResultCrystal(CrystalLootDAO crystalLoot)
    {
        this.currentCrystalLoot = crystalLoot;

        this.currentCard = CrystalSlotCard.getFromCache();

        // Only the first crystal stack of the loot is previewed, so crystalStacks must not be
        // empty.
        CrystalTemplate crystalTemplate = TemplateDB.GetCrystalTemplateByID( crystalLoot.crystalStacks[0].crystal_ref );

        this.currentCard.SetupSimplePreview( crystalTemplate.Level, (int) crystalTemplate.Color );

        this.currentCard.transform.parent = this.transform;
        this.currentCard.transform.localPosition = Vector3.zero;

        // This handler removes itself when it runs, so each shown card handles one click.
        this.currentCard.Infobutton.OnClick += moveToInventory;
    }


    private void moveToInventory()
    {
        this.SetScanningActive(CrystalMining.ActiveInstance.RemainingMinings > 0);
        this.currentCard.Infobutton.OnClick -= moveToInventory;
        CrystalMining.ActiveInstance.moveToPlayerInventory( this.currentCrystalLoot );
        this.currentCard.returnToCache();
        this.UpdateMiningQuantity();

    }

    private CrystalSlotCard currentCard;
    private CrystalLootDAO currentCrystalLoot;

    private void SendProbe()
    {
		// Advancing the player's mining position is what reduces the remaining count that
		// UpdateMiningQuantity reads.
		GameState.Player.DAO.crystal_mining_pos++;
		this.UpdateMiningQuantity();
		this.SetScanningActive( false );
		this.ButtonSendProbe.gameObject.SetActive( false );
		this.ButtonBuyProbes.gameObject.SetActive( false );
        
        this.Miner.StartFlight( HomeBase.PlayerHomeBase.HomePlanet.transform );
    }

    public void CreateDiggingFx()
    {
        JJAbramsFlare.Create( this.SurfaceHitPoint.gameObject );
        CameraShake.ActiveInstance.ShakePlanet();
        Soundman.ActiveInstance.MonkeyCheer( 2.0f );

        this.MiningFX.SetActive(true);
    }

    public void OnProbeReturned()
    {

        // Fresh locations are placed after each collection, so the next scan looks for a new spot.
        CrystalMining.ActiveInstance.GetMineCrystal();
        this.UpdateMiningQuantity();
        this.SetupResourcePositions();

        this.MiningFX.SetActive(false);
    }

    private void BuyProbes()
    {
        CrystalMining.ActiveInstance.BuyProbes();
    }

    public void OnProbesBought()
    {
		this.UpdateMiningQuantity();
		// Callback for the purchase started by BuyProbes; scanning resumes once probes arrive.
		this.SetScanningActive( true );
    }

    void OnEnable()
    {
        // Handlers are attached while the screen is enabled and detached in OnDisable, so hidden
        // screens ignore clicks.
        this.CloseButton.OnClick += hide;
        this.ButtonSendProbe.OnClick += SendProbe;
        this.ButtonBuyProbes.OnClick += BuyProbes;
    }

    void OnDisable()
    {
        this.CloseButton.OnClick -= hide;
        this.ButtonSendProbe.OnClick -= SendProbe;
        this.ButtonBuyProbes.OnClick -= BuyProbes;
    }
}
