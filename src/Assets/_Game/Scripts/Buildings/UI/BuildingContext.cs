/*
 * Shows a context panel for one selected building. Static create removes any earlier panel,
 * instantiates the prefab, runs Setup and stores the result in currentInfo, which removeCurrent
 * and closeWindow act on. Setup fills the title bar and slides the panel up; showDetails then
 * slides in the detail bar while the monkey pops up with a bark. The buttons wired in OnEnable
 * open sub-windows: each toggle first resizes the title bar through expandTitlebarHalf (state 1)
 * or expandTitlebarFull (state 2), both of which close other sub-windows, and collapseTitlebar
 * returns to state 0. Sub-window references are static, so a window created from one panel is
 * shown again by later panels instead of being recreated.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class BuildingContext : MonoBehaviour {

    // the root game objects
    public GameObject TitleBar;
    public GameObject detailBar;
    public GameObject Monkey;
    public BuildingContextMonkey ContextMonkey;
    public MarkObjectLine markObjectLine;
    public tk2dSlicedSprite TitlebarBg;
    public SlottedCrystalsIcon  ScIcon;
    [HeaderAttribute("TweenValues")]
    public float winOpenDuration=.2f;
    public float zoomDuration=.2f;
    /// <summary>
    /// showMonkey picks one at random when the template's DamageAmount is above zero, so it needs
    /// at least one clip for such buildings.
    /// </summary>
    public AudioClip[] DefenseBarks;

	[HeaderAttribute("Buttons")]
    public tk2dUIItem LevelupButton;
    public tk2dUIItem FunctionButton;
    public tk2dUIItem CrystalButton;
    public tk2dUIItem InfoButton;
    public tk2dUIItem CloseButton;
	
    [HeaderAttribute("BuidlingTextMeshes")]
    public LevelAndNameCombo NameCombo;

	[HeaderAttribute("LocaTextMeshes")]
    public tk2dTextMesh CrystalsLabelText;
    public tk2dTextMesh LevelupLabelText;
    public tk2dTextMesh FunctionLabelText;
	
	[HeaderAttribute("FunctionIcons")]
    public tk2dSprite FuncBuildIconBuilding;
    public tk2dSprite FuncBuildIconBuildUnit;
    public tk2dSprite FuncBuildIconFleet;
    public tk2dSprite FuncCollectIconBanana;
    public tk2dSprite FuncCollectIconIron;
    public tk2dSprite FuncCollectIconOxygen;
    public tk2dSprite FuncCollectIconCrystals;
    public tk2dSprite FuncScanIcon;
    public tk2dSprite FuncFusionIcon;
    public tk2dSprite FuncFillIcon;
    public tk2dSprite FuncTrafoIcon;

	/// <summary>
	/// Where the marker line moves to when the title bar is half expanded.
	/// </summary>
	public Transform infobuttonHalfPosition;
	[HeaderAttribute("Dimensions")]
    public tk2dSlicedSprite DimensionsTitleLevelup;
	/// <summary>
	/// Where the name moves to when the title bar is half expanded.
	/// </summary>
	public Transform nameHalfPosition;
	
	
	/// <summary>
	/// Captured in Awake from the prefab layout; collapse and closeAllWindows tween the name back
	/// to it.
	/// </summary>
	private Vector3 nameClosedPosition;
    private Building building;
    /// <summary>
    /// Closed size is read in Setup; the open size takes its width from DimensionsTitleLevelup and
    /// keeps the closed height.
    /// </summary>
    private Vector2 titleBarClosedDimensions;
    private Vector2 titleBarOpenDimensions;
    private bool winIsOpen = false;
    private Vector3 markerTargetIdle;
    /// <summary>
    /// The one panel the static methods act on; null when no panel is shown.
    /// </summary>
    private static BuildingContext currentInfo;
    private static Camera camera3d;
    private static Camera camera2d;
    private DistanceCamera distanceCamera;
	
	// window references:
    private static WinConstructBuilding buyBuildingWin;
    private static WinConstructUnit buyUnitWin;
    private static WinLevelupBuilding levelupWin;
    private static WinHangar winHangar;
    private static WinInfoBuilding infoWin;
    private static WinTrafo trafoWin;

	
	/// <summary>
	/// Set in Awake to the most recently awakened panel; nothing here clears it.
	/// </summary>
	public static BuildingContext ActiveInstance {
		get; private set;
	}

	private Vector3 basePosition;
	private Vector3 monkeyBasePosition;
	private Vector3 monkeyOffPosition;
	private int titlebarState; // 0 = collapsed; 1=expanded halved; 2=expanded full;
	private bool levelupEnabled=true;
	private bool functionEnabled=true;
	
	/// <summary>
	/// While false, removeCurrent ignores this panel, so it cannot be closed through the static
	/// path.
	/// </summary>
	public bool interactionEnabled = true;
	
	
	
	/// <summary>
	/// Caches both cameras, records the rest positions of the name and the monkey, parks the monkey
	/// below its rest spot and hides the detail bar until showDetails runs.
	/// </summary>
	void Awake() {
		ActiveInstance = this;

		camera3d = Camera.main;
        camera2d = tk2dCamera.Instance.GetComponent<Camera>();
        distanceCamera = Camera.main.GetComponent<DistanceCamera>();

        nameClosedPosition = NameCombo.transform.localPosition;
		monkeyBasePosition = Monkey.transform.localPosition;
		// Three units below the rest spot, e.g. rest y 1.2 gives off y -1.8; showMonkey tweens
		// back up from here.
		monkeyOffPosition = new Vector3(monkeyBasePosition.x,monkeyBasePosition.y-3, monkeyBasePosition.z);
		Monkey.transform.localPosition = monkeyOffPosition;
		detailBar.SetActive(false);
		
	}
 
	/// <summary>
	/// While true, create returns at once and no panel opens.
	/// </summary>
	private static bool isBlocked;
	public static void SetBlocked(bool b){ isBlocked=b;
    }

    public void ShowLevelupDelayed(float delay)
    {
        // Invoke finds the target by its name string, so renaming showRemoteLevelupWin stops this
        // silently.
        Invoke("showRemoteLevelupWin", delay);
    }
	
	public void showRemoteLevelupWin(){
        HourGlass.ActiveInstance.Activate(false);
        // Goes through the button's click path, so the levelupEnabled guard in toggleLevelupWin
        // still applies when the handler is subscribed.
        LevelupButton.SimulateClick();
	}


    public void UpdateBuildingCrystalState()
    {
        // Does nothing before Setup has assigned a building.
        if(building!=null)ScIcon.SetupBuilding(building);
    }
    
	/// <summary>
	/// Must run after Awake, which caches cameras and rest positions, and before any button
	/// handler, since all of them read building.
	/// </summary>
	public void Setup(Building selection) {
        GuiMain.ActiveInstance.SetWinOpenMode(true);
        building = selection;
        UpdateBuildingCrystalState();
        NameCombo.Setup(selection.Template.Level, selection.Template.Name);
        titleBarClosedDimensions = TitlebarBg.dimensions;
        
		detailBar.SetActive(false);
		
		// After reparenting under the bottom-right GUI anchor, the base position is taken from the
		// prefab's local position, so placement comes from the prefab.
		transform.parent=PrefabLibrary.ActiveInstance.ParentGuiBottomRight;
		basePosition=PrefabLibrary.ActiveInstance.BuildingContext.transform.localPosition;
		transform.localPosition = basePosition;
		markObjectLine.followTransform = selection.View.transform;

        // a bit disgustingly...:
        Vector3 thisPos = camera3d.WorldToScreenPoint(selection.View.transform.position);
        thisPos = camera2d.ScreenToWorldPoint(thisPos);
        thisPos = transform.position - thisPos;

        thisPos.z = 0;
        
        
        
		
		// Starts half a unit below base; the tween below brings it up over zoomDuration and calls
		// showDetails on completion.
		transform.localPosition = new Vector3(basePosition.x, basePosition.y-.5f, basePosition.z);
        
        titleBarClosedDimensions = TitlebarBg.dimensions;
        titleBarOpenDimensions = DimensionsTitleLevelup.dimensions;
        // Keeps the closed height so only the width animates, e.g. closed 200x40 and level-up
        // 320x60 give open 320x40.
        titleBarOpenDimensions.y = titleBarClosedDimensions.y;
        markerTargetIdle = markObjectLine.transform.localPosition;
        
        // animate apearing
        HOTween.To(transform, zoomDuration, new TweenParms().
            // the sprite
            Prop("localPosition", basePosition).OnComplete(new TweenDelegate.TweenCallback(showDetails))
            );
        
		showMonkey();
		
		
		BuildingTemplate nextLevelTemplate = TemplateDB.GetNextLevelBuildingTemplate(selection.Template);
		// A next-level template with the same TemplateID is taken to mean the top level: the
		// button is greyed out, its handler removed and levelupEnabled cleared.
		if(nextLevelTemplate.TemplateID==selection.Template.TemplateID){
			Debug.LogWarning("no next level for building found!");
			
            LevelupButton.OnClick -= toggleLevelupWin;
            LevelupButton.GetComponent<ColorButton>().setEnabled(false);
			levelupEnabled=false;
		}
	
        

        CrystalsLabelText.text = StringDB.Get(95).ToUpper();
        LevelupLabelText.text = StringDB.Get(94).ToUpper();
        setupFunctionButton();
    }

	private void setFunctionEnabled(bool value){
		functionEnabled=value;
		FunctionButton.GetComponent<ColorButton>().setEnabled(value);
	}
	
	/// <summary>
	/// Hides every icon, then shows one by building type. Specific types are checked before the
	/// generic Capacity test, and a building matching none loses the whole function button. Only
	/// the greenhouse and shipyard set a label here; others keep whatever text the mesh already
	/// has.
	/// </summary>
	private void setupFunctionButton() {
		
		functionEnabled=true;
		FuncBuildIconBuilding.gameObject.SetActive(false);
		FuncBuildIconFleet.gameObject.SetActive(false);
		FuncBuildIconBuildUnit.gameObject.SetActive(false);
		FuncCollectIconBanana.gameObject.SetActive(false);
        FuncCollectIconIron.gameObject.SetActive(false);
        FuncCollectIconOxygen.gameObject.SetActive(false);
        FuncScanIcon.gameObject.SetActive(false);
        FuncFusionIcon.gameObject.SetActive(false);
        FuncFillIcon.gameObject.SetActive(false);
        FuncTrafoIcon.gameObject.SetActive(false);
		FuncCollectIconCrystals.gameObject.SetActive(false);
		
		int BuildingType = building.Template.TypeID;
		
		
		if(BuildingType == BuildingTypes.BananaGreenhouse){
			FunctionLabelText.text = StringDB.Get(93).ToUpper();
			FuncCollectIconBanana.gameObject.SetActive(true);
			setFunctionEnabled(true);
		}else if(BuildingType == BuildingTypes.IronMine){
			FuncCollectIconIron.gameObject.SetActive(true);
			setFunctionEnabled(true);
		}else if(BuildingType == BuildingTypes.OxygenConverter){
			FuncCollectIconOxygen.gameObject.SetActive(true);
			setFunctionEnabled(true);
		}else if(BuildingType == BuildingTypes.ExplorationCenter){
			FuncScanIcon.gameObject.SetActive(true);
		}else if(BuildingType == BuildingTypes.ConstructionCenter){
			FuncBuildIconBuilding.gameObject.SetActive(true);
		}else if(BuildingType == BuildingTypes.Shipyard){
			FunctionLabelText.text = StringDB.Get(92).ToUpper();
			FuncBuildIconBuildUnit.gameObject.SetActive(true);
		}else if(BuildingType == BuildingTypes.SpaceCarrier){
			FuncBuildIconFleet.gameObject.SetActive(true);
		}else if(BuildingType == BuildingTypes.Hangar){
			FuncBuildIconFleet.gameObject.SetActive(true);
		}else if(BuildingType == BuildingTypes.CrystalReactor){
			FuncFusionIcon.gameObject.SetActive(true);
		}
        else if (BuildingType == BuildingTypes.TransformerID){
			FuncTrafoIcon.gameObject.SetActive(true);
		}
		else if (building.Template.Capacity>0){
            FuncFillIcon.gameObject.SetActive(true);
        } else {
			FunctionButton.gameObject.SetActive(false);
		}
    }

    /// <summary>
    /// Only runs in home mode. Uses the bar's current position as the target, drops it three units
    /// and eases it back in 0.15 seconds.
    /// </summary>
    public void showDetails()
    {
        if (!GuiMain.ActiveInstance.HomeMode)
        {
            return;
        }
        Vector3 basePos =detailBar.transform.localPosition ;
        Vector3 offPos = basePos;
        offPos.y -= 3f;
        detailBar.transform.localPosition = offPos;
        
        detailBar.SetActive(true) ;
        HOTween.To(detailBar.transform, .15f, new TweenParms().
            // the sprite
            Prop("localPosition", basePos).Ease(EaseType.EaseOutCubic)
            );
    }
	
	
	/// <summary>
	/// Only acts when GuiMain exists: leaves window-open mode, hides the marker, returns the camera
	/// to the home base and destroys the panel; otherwise the panel stays.
	/// </summary>
	public void remove()
	{
        if (GuiMain.ActiveInstance != null)
        {
            GuiMain.ActiveInstance.SetWinOpenMode(false);
            markObjectLine.gameObject.SetActive(false);
            distanceCamera.SwitchToCamMode(BasesManager.CurrentHomeBase.transform, distanceCamera.ModeBase, PlanetManager.ActiveInstance.CurrentPlanet.OrbitRotation, 0f, false, false);
            
            destroy();
        }
    }

    public void destroy()
    {
        Destroy(this.gameObject);
        
    }
	
    /// <summary>
    /// Checks run in order: missing cameras or block; then, if the current panel has an expanded
    /// title bar and forceRemove is false, the click only closes that panel; then battle; only then
    /// is the panel replaced.
    /// </summary>
    public static void create(Building selection, bool forceRemove=false)
	{

        if (tk2dCamera.Instance==null || Camera.main == null || isBlocked)
        {
 	        return;
        }
       
        if (currentInfo!=null && currentInfo.titlebarState>0 && !forceRemove )
        {
            removeCurrent();
        	return;
        }
        
       
        if (BattleUi.ActiveInstance.InBattle) {
        	return;
        }
        
        removeCurrent();
        
        // The new building's range marker goes on here; removeCurrent switches off the old one.
        if (selection.View!=null) selection.View.GetComponent<BuildingView>().ShowRangeMarker(true);
     
        BuildingContext info = (BuildingContext)Instantiate(PrefabLibrary.ActiveInstance.BuildingContext);
        removeCurrent();

		info. Setup(selection);
        // Assigned only after Setup, so static calls never see a half-built panel.
        currentInfo = info;
        ClickHighlight.ActiveInstance.showHighlight(Input.mousePosition);
        Soundman.PlayGuiBloop();
        WindowManager.openWin(currentInfo.gameObject);
    }
    
    
    
    
    
    /// <summary>
    /// Parameterless wrapper for callers that need a no-argument method.
    /// </summary>
    private void showMonkeyTrue(){
    	showMonkey(true);
    }
	private void showMonkey(bool value =true){
		if(value){
            Soundman.ActiveInstance.PlayMonkeyBark();
            // Defensive buildings add a random bark from DefenseBarks on top of the normal monkey
            // bark.
            if (building.Template.DamageAmount > 0) Soundman.ActiveInstance.PlayBattleSound(DefenseBarks[Random.Range(0,DefenseBarks.Length)],1,.5f,1.5f);
			Monkey.transform.localPosition = monkeyOffPosition;
			Monkey.SetActive(value);
			ContextMonkey.Setup(building);
			HOTween.To(Monkey.transform, .25f, new TweenParms().
				// the sprite
				Prop("localPosition", monkeyBasePosition)
				);
		}else{ 
			Monkey.SetActive(false);
		}
	}
    
	/// <summary>
	/// Level-up and info windows are deactivated and, with destroyThem, destroyed and their
	/// references cleared; the others are only hidden, most only when active. Title bar and name
	/// then tween back to closed, and markers are shown again. titlebarState is left unchanged.
	/// </summary>
	private void closeAllWindows(bool destroyThem=false)
    {
		if(levelupWin!=null) {
			levelupWin.gameObject.SetActive(false);
			if(destroyThem){
				Destroy(levelupWin.gameObject);
				levelupWin=null;
			}	
		}
    	if(infoWin!=null) {
			infoWin.gameObject.SetActive(false);
			if(destroyThem){ 
				Destroy(infoWin.gameObject);
				infoWin=null;
			}	
		}
		
		if(buyBuildingWin!=null) buyBuildingWin.hide();
		if(buyUnitWin!=null && buyUnitWin.gameObject.activeSelf) buyUnitWin.hide();
		if(winHangar!=null && winHangar.gameObject.activeSelf) winHangar.hide();
		if(trafoWin!=null && trafoWin.gameObject.activeSelf) trafoWin.hide();
		// The reap window is tested with activeInHierarchy, unlike the others, which use
		// activeSelf.
		if(WinReapBuilding.ActiveInstance!=null && WinReapBuilding.ActiveInstance.gameObject.activeInHierarchy) WinReapBuilding.ActiveInstance.hide();
		if(WinCrystalInventory.ActiveInstance!=null && WinCrystalInventory.ActiveInstance.gameObject.activeSelf) WinCrystalInventory.ActiveInstance.hide();
		if(WinConstructUnit.ActiveInstance!=null && WinConstructUnit.ActiveInstance.gameObject.activeSelf) WinConstructUnit.ActiveInstance.hide();
		
		
		HOTween.To(TitlebarBg, winOpenDuration, new TweenParms().
				// the sprite
				Prop("dimensions",titleBarClosedDimensions));
		HOTween.To(NameCombo.transform, winOpenDuration, new TweenParms().
		// the sprite
				Prop("localPosition",nameClosedPosition)	);
		markObjectLine.gameObject.SetActive(true);
		BuildingMarker.ShowAll(true);
    }

	
	
	public void Close(){
        removeCurrent();
	}
	
	/// <summary>
	/// Ignored while the panel's interactionEnabled is false. Otherwise it clears the range marker,
	/// hides sub-windows without destroying them and removes the panel; currentInfo is cleared even
	/// when remove skipped the destroy.
	/// </summary>
	public static void removeCurrent()
    {
        if(currentInfo!=null && currentInfo.interactionEnabled){
        	if(currentInfo.building.View!=null) currentInfo.building.View.GetComponent<BuildingView>().ShowRangeMarker(false);
		
			currentInfo.closeAllWindows();
	
		        currentInfo.remove();
		        currentInfo = null;
        }
        
    }

    /// <summary>
    /// Closes sub-windows and brings the monkey back but keeps the panel open, and titlebarState
    /// keeps its value.
    /// </summary>
    public static void closeWindow()
    {
        if(currentInfo!=null){
        	currentInfo.closeAllWindows();
        	currentInfo.showMonkey();
        }
    }
    
    
	
	/// <summary>
	/// Toggle pattern shared by the window handlers: no window creates one, an active one is
	/// hidden, an inactive one is rebound to this building and shown again, since the static window
	/// may come from an earlier panel.
	/// </summary>
	private void toggleLevelupWin(){
		if (!levelupEnabled) return;
		if(levelupWin==null){
			expandTitlebarHalf();
			levelupWin=WinLevelupBuilding.create(building);
			levelupWin.show();
		}else{
			if(levelupWin.gameObject.activeSelf){
				levelupWin.hide();
			}else{
				expandTitlebarHalf();
				levelupWin.updateBuilding(building);
				levelupWin.show();
			}
		}
	}
	
	/// <summary>
	/// Stretches the title bar across the screen. relW is screen width in world units times 100
	/// over the sprite's x scale: extents -5 to 5 at scale 1 give relW 1000, bar width 1035 and
	/// name x -1000/200+0.85 = -4.15.
	/// </summary>
	private void expandTitlebarFull(){
		titlebarState=2;
		closeAllWindows();
		showMonkey(false);
		markObjectLine.gameObject.SetActive(false);
		tk2dCamera camTk = tk2dCamera.Instance.GetComponent<tk2dCamera>();
        float relW =  (-camTk.ScreenExtents.xMin + camTk.ScreenExtents.xMax) * 100 / TitlebarBg.scale.x;
        Vector2 target = new Vector2( relW +35 , TitlebarBg.dimensions.y);

        HOTween.To(TitlebarBg, winOpenDuration, new TweenParms().
                // the sprite
                Prop("dimensions", target));
        Vector3 naPos = new Vector3(-relW / 200 + .85f, nameClosedPosition.y, nameClosedPosition.z);

        HOTween.To(NameCombo.transform, winOpenDuration, new TweenParms().
       // the sprite
        Prop("localPosition", naPos));

	}
	

	
	/// <summary>
	/// Undoes either expansion: marker, monkey, bar size, name and camera go back to idle, and the
	/// state becomes 0.
	/// </summary>
	public void collapseTitlebar(){
		markObjectLine.gameObject.SetActive(true);
		showMonkey();
		HOTween.To(markObjectLine.transform, winOpenDuration, new TweenParms().
			Prop("localPosition",markerTargetIdle));
		HOTween.To(TitlebarBg, winOpenDuration, new TweenParms().
			// the sprite
			Prop("dimensions",titleBarClosedDimensions));	
		HOTween.To(NameCombo.transform, winOpenDuration, new TweenParms().
			// the sprite
			Prop("localPosition",nameClosedPosition)	);	
        distanceCamera.SwitchToCamMode(HomeBase.PlayerHomeBase.transform, distanceCamera.ModeBase, HomeBase.PlayerHomeBase.HomePlanet.OrbitRotation, 0f, false, false);
		ColorButton.setAllInactive();
        BuildingMarker.ShowAll(true);
        titlebarState=0;
	}
	
	/// <summary>
	/// The camera call reads titlebarState before it is set to 1, so its flag is true only when
	/// coming from collapsed. Base construction input is switched off while half expanded.
	/// </summary>
	private void expandTitlebarHalf(bool zoomIn = true){
		
		closeAllWindows();
		showMonkey(false);
        BaseConstruction.ActiveInstance.enabled = false;
		
		HOTween.To(markObjectLine.transform, winOpenDuration, new TweenParms().
			Prop("localPosition", infobuttonHalfPosition.localPosition));
		HOTween.To(NameCombo.transform, winOpenDuration, new TweenParms().
			// the sprite
				Prop("localPosition",nameHalfPosition.localPosition));
		HOTween.To(TitlebarBg, winOpenDuration, new TweenParms().
			// the sprite
			Prop("dimensions",titleBarOpenDimensions));
        distanceCamera.SwitchToCamMode(building.View.transform, distanceCamera.ModeBuildingDetail, HomeBase.PlayerHomeBase.HomePlanet.OrbitRotation, 0f, titlebarState==0, false);
        Camera.main.GetComponent<DistanceCamera>().SetBuildMode(false);
		titlebarState=1;	
	}

	
	/// <summary>
	/// The camera switch comes before expandTitlebarFull so titlebarState==0 still reflects the
	/// state before expansion.
	/// </summary>
	private void toggleBuildWin() {
		if (buyBuildingWin==null){
            distanceCamera.SwitchToCamMode(HomeBase.PlayerHomeBase.transform, distanceCamera.ModeConstruct, HomeBase.PlayerHomeBase.HomePlanet.OrbitRotation, 0f, titlebarState==0, false);
			expandTitlebarFull();
			buyBuildingWin=WinConstructBuilding.create(building);
			buyBuildingWin.show();
		}else{
			// Tests the window's static ActiveInstance rather than the buyBuildingWin field.
			if(WinConstructBuilding.ActiveInstance.gameObject.activeSelf){
				collapseTitlebar();
				buyBuildingWin.hide();
			}else{
                distanceCamera.SwitchToCamMode(HomeBase.PlayerHomeBase.transform, distanceCamera.ModeConstruct, HomeBase.PlayerHomeBase.HomePlanet.OrbitRotation, 0f, titlebarState==0, false);
				expandTitlebarFull();
				buyBuildingWin.show();
			}
		}
	}
    /// <summary>
    /// Shares WinCrystalInventory with toggleCrystalWin: it closes only when the window is open in
    /// fusion mode; open in normal mode, it is set up again in fusion mode. After create it relies
    /// on ActiveInstance being set.
    /// </summary>
    private void toggleCrystalFusionWin()
    {
        if (WinCrystalInventory.ActiveInstance == null)
        {
            WinCrystalInventory.create();            
        }
        else if (WinCrystalInventory.ActiveInstance.gameObject.activeSelf)
        {
            if (WinCrystalInventory.ActiveInstance.fusionMode)
            {
                WinCrystalInventory.ActiveInstance.hide();
                collapseTitlebar();
                return;
            }
        }
        expandTitlebarFull();
        WinCrystalInventory.ActiveInstance.Setup(building, true);
        WinCrystalInventory.ActiveInstance.show();
    }
	
	/// <summary>
	/// Mirror of toggleCrystalFusionWin: closes only when open in normal mode, else sets up the
	/// inventory in normal mode.
	/// </summary>
	private void toggleCrystalWin() {
		if (WinCrystalInventory.ActiveInstance==null){
			WinCrystalInventory.create();
		}else if (WinCrystalInventory.ActiveInstance.gameObject.activeSelf){
			if(!WinCrystalInventory.ActiveInstance.fusionMode){
				WinCrystalInventory.ActiveInstance.hide();
				collapseTitlebar();
				return;
			}
		}
		expandTitlebarFull();
		WinCrystalInventory.ActiveInstance.Setup(building, false);
		WinCrystalInventory.ActiveInstance.show();
	}
	
	/// <summary>
	/// Info opens half expanded; Setup runs on every show so the window reflects the current
	/// building.
	/// </summary>
	private void toggleInfoWin() {
		if (infoWin==null){
			expandTitlebarHalf();
			infoWin=WinInfoBuilding.create(building);
			infoWin.Setup(building);
			infoWin.show();
		}else{
			if (infoWin.gameObject.activeSelf){
				infoWin.hide();
				collapseTitlebar();
			}else{
				expandTitlebarHalf();
				infoWin.Setup(building);
				infoWin.show();
			}	
		}
	}
    /// <summary>
    /// OnEnable and OnDisable subscribe and unsubscribe the same handlers, so a disabled panel
    /// reacts to no button.
    /// </summary>
    void OnEnable()
    {
        LevelupButton.OnClick += toggleLevelupWin;
        FunctionButton.OnClick += doFunction;
        CrystalButton.OnClick += toggleCrystalWin;
        InfoButton.OnClick += toggleInfoWin;
        CloseButton.OnClick += Close;
    }

    void OnDisable()
    {
        LevelupButton.OnClick -= toggleLevelupWin;
        FunctionButton.OnClick -= doFunction;
        CrystalButton.OnClick -= toggleCrystalWin;
        InfoButton.OnClick -= toggleInfoWin;
        CloseButton.OnClick -= Close;
    }
   
	
	// hide buttons during buildmode
    public void SetInteractionEnabled(bool b)
    {
        // Unsubscribing first means enabling twice never adds a handler twice.
        OnDisable();
		if(b)OnEnable();
        interactionEnabled = b;
    }
	
	// retrieve/reap resources handler
	private void toggleReapWin(){
		
		if(WinReapBuilding.ActiveInstance!=null && WinReapBuilding.ActiveInstance.gameObject.activeInHierarchy){
			collapseTitlebar();
			WinReapBuilding.ActiveInstance.hide();
		}else{
			expandTitlebarHalf(false);
            WinReapBuilding.create(building);
            
		}
	}
	
	private void showExplorationScreen() {
        ExplorationScreen.create();
    }
	
	
	
	
	/// <summary>
	/// Chooses the action by type in a different order than setupFunctionButton: producers other
	/// than the main reactor open the reap window, storage toggles the missing-resource window, and
	/// the exploration center is reached only if it has neither. Anything left opens the build
	/// window.
	/// </summary>
	private void doFunction(){
		if(!functionEnabled)return;
		if(building.Template.TypeID == BuildingTypes.Shipyard){
			toggleUnitBuyWin();
		}else if(building.Template.TypeID == BuildingTypes.Hangar || building.Template.TypeID == BuildingTypes.SpaceCarrier){
			toggleFleetWin();
		}else if(building.Template.TypeID == BuildingTypes.CrystalReactor){
			toggleCrystalFusionWin();
		}else if(building.Template.ProductionRate>0 && building.Template.TypeID != BuildingTypes.MainReactor ){
			toggleReapWin();
		}else if (building.Template.Capacity>0){
            WinResourceMissingNew.ActiveInstance.toggle(building.Template.ResourceType);
		}else if (building.Template.TypeID==BuildingTypes.ExplorationCenter){
			showExplorationScreen();
		}else if (building.Template.TypeID==BuildingTypes.TransformerID){
			toggleTrafoWin();
        } else {
			toggleBuildWin();
		}
	}
	
	
	/// <summary>
	/// Fleet window for both hangar and carrier, always full width.
	/// </summary>
	private void toggleFleetWin(){
		if (winHangar==null){
			winHangar=WinHangar.create(building);
			expandTitlebarFull();
			winHangar.show();
		}else{
			if (winHangar.gameObject.activeSelf){
				collapseTitlebar();
				winHangar.hide();
			}else{
				expandTitlebarFull();
				winHangar.show();
			}		
		}
	}
	
	/// <summary>
	/// Transformer window uses the half-expanded layout.
	/// </summary>
	private void toggleTrafoWin(){
		if (trafoWin==null){
			trafoWin=WinTrafo.create(building);
			expandTitlebarHalf();
			trafoWin.show();
		}else{
			if (trafoWin.gameObject.activeSelf){
				collapseTitlebar();
				trafoWin.hide();
			}else{
				expandTitlebarHalf();
				trafoWin.show();
			}		
		}
	}
    
	/// <summary>
	/// The camera switch follows expandTitlebarFull and always passes true, unlike the build
	/// window, which passes the pre-expansion state.
	/// </summary>
	private void toggleUnitBuyWin(){
		if (buyUnitWin==null){
			expandTitlebarFull();
			buyUnitWin=WinConstructUnit.create();
			buyUnitWin.show();
            distanceCamera.SwitchToCamMode(HomeBase.PlayerHomeBase.transform, distanceCamera.ModeConstruct, HomeBase.PlayerHomeBase.HomePlanet.OrbitRotation, 0f, true, false);
		}else{
			if (buyUnitWin.gameObject.activeSelf){
				collapseTitlebar();
				buyUnitWin.hide();
			}else{
				expandTitlebarFull();
				buyUnitWin.show();
                distanceCamera.SwitchToCamMode(HomeBase.PlayerHomeBase.transform, distanceCamera.ModeConstruct, HomeBase.PlayerHomeBase.HomePlanet.OrbitRotation, 0f, true, false);
			}		
		}
	}

}
