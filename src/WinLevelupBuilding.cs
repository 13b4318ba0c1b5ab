/*
 * Drives a building's upgrade window. Setup makes one action row for each resource the next level
 * costs, plus a final energy row that stays disabled until the others are paid. A row click goes
 * through AddResource, which checks resources and may hand off to the missing-resource dialog, and
 * doAddResource then sends the upgrade request. UpgradeResponseCallback marks the row done and
 * applies the server's building data. When the level changes, it swaps the building's scene view
 * for the new level's prefab. Disabling the window destroys it.
 */
using UnityEngine;
using Holoville.HOTween;

public class WinLevelupBuilding : MonoBehaviour {

    public static WinLevelupBuilding ActiveInstance { get; private set; }

    public Transform statComboPosition;
    
    public UpgradeActionPrefab ActionPrefab;
    
    public LevelAndNameCombo winTitle;
    public tk2dTextMesh winSubTitle;
    
 	public tk2dUIItem CloseButton;
  	public tk2dUIItem CloserBg;
	
	public GameObject DeckHintCarrier;
	public GameObject DeckHintHangar;

	/// <summary>
	/// Number of resource rows still unpaid. Setup raises it, each successful response lowers it,
	/// and the final row unlocks at zero.
	/// </summary>
	int baseResourcesToDo;

	UpgradeActionPrefab currentAction;
	UpgradeActionPrefab finalAction;

	Vector3 targetPosition;
	Vector3 startPosition;

	/// <summary>
	/// Premium amount of a pending request. It is subtracted from the player's powerCore on success
	/// and cleared after the response.
	/// </summary>
	int currentPremiumAmount;
	
	Building building;
	
	/// <summary>
	/// Does nothing for a row already done. The energy row is refused with a message while any
	/// resource row is unpaid. If the resource check fails, doAddResource becomes the
	/// missing-resource dialog's confirm callback instead of running now.
	/// </summary>
	public void AddResource(UpgradeActionPrefab upgradeActionPrefab)
	{
		currentAction = upgradeActionPrefab;
		
		if(!currentAction.isDone){
			if(currentAction.resourceType == Currencies.Energy){
				if(baseResourcesToDo > 0){
					OnscreenMessages.ActiveInstance.Enqueue(StringDB.Get(224), OnscreenMessages.ActiveInstance.alertColor);
					return;
				}
			}
			
			if(!WinResourceMissingNew.ActiveInstance.checkResource(currentAction.resourceType, currentAction.resourceAmount, false)){
				WinResourceMissingNew.ActiveInstance.ExecuteConfirmCallback = doAddResource;
				return;
			}
			
			doAddResource();
			
		}
	}

    /// <summary>
    /// Works on currentAction as set by AddResource. The response callback is registered before the
    /// request is pushed.
    /// </summary>
    public void doAddResource()
    {
        HourGlass.ActiveInstance.Activate(true);
        CommandProcessor.RegisterCallback(typeof(ClientCmdBuildingUpgradeResp), UpgradeResponseCallback, this);
        ServerQueue.PushToServer(new ServerCmdBuildingUpgrade(building.ID, (int)currentAction.resourceType));
        OnscreenMessages.ActiveInstance.Enqueue(building.Template.Name + ": "+currentAction.resourceAmount +" "+StringDB.getStringForResource(currentAction.resourceType) + " "+StringDB.Get(353), OnscreenMessages.ActiveInstance.defaultColor);

		if(currentAction.resourceType == Currencies.Premium){
			// Only premium spends are remembered, for deduction from local data once the server
			// accepts them.
			currentPremiumAmount = currentAction.resourceAmount;
		}
    }

	public void updateBuilding(Building building){
		if(this.building == building) return;
	}
	
	/// <summary>
	/// Starts 5.3 units below the position captured in Awake and slides up to it over 0.25 seconds,
	/// with building markers hidden.
	/// </summary>
	public void show() {
		BuildingMarker.ShowAll(false);

		Vector3 startPos = targetPosition;
		startPos.y -= 5.3f;
		transform.localPosition = startPos;
		gameObject.SetActive(true);
		HOTween.To(transform, 0.25f , new TweenParms().Prop("localPosition", targetPosition, false));
	}

	/// <summary>
	/// Deactivating runs OnDisable, which destroys this window.
	/// </summary>
	public void hide() 
	{
		deactivate();
		BuildingContext.ActiveInstance.collapseTitlebar();
	}
	
	public void deactivate(){
		gameObject.SetActive(false);
	}
	
    /// <summary>
    /// Deregisters itself first. On success, the row is marked done and the counter lowered. The
    /// local building is then found by the returned id and given the template the server names.
    /// </summary>
    private void UpgradeResponseCallback(BaseClientCmd command, Object parameter)
    {
        HourGlass.ActiveInstance.Activate(false);
        CommandProcessor.DeregisterCallback(typeof(ClientCmdBuildingUpgradeResp), this.UpgradeResponseCallback);
        ClientCmdBuildingUpgradeResp upgradeRes = (ClientCmdBuildingUpgradeResp)command;


        if (upgradeRes.ErrorCode == (int)ErrorCode.NoError)
        {
        	currentAction.setIsDone();
        	baseResourcesToDo--;

            // this will be a reference to the building where the upgrade happened
            BuildingDAO referenceBuildingBeforeUpgrade = upgradeRes.building;

            // lets find this in the player setup...
            Building building = GameState.FindPlayerBuilding(referenceBuildingBeforeUpgrade.id);
            
            
            BuildingTemplate newTemplate = TemplateDB.GetBuildingTemplateByID(referenceBuildingBeforeUpgrade.building_ref);
            
            GameObject newPrefab = PrefabDB.GetBuildingPrefab(newTemplate.TypeID, newTemplate.Level);
            
            BuildingTemplate oldTemplate = building.Template;

			// Buffs are stopped while the old data is in place and started again after the new
			// data is set.
			GameState.Player.StopGlobalBuffs(building);
			
            building.SetData(referenceBuildingBeforeUpgrade, newTemplate);

			GameState.Player.StartGlobalBuffs(building);
			
			// Unit and crystal inventories are rebuilt for the updated building, then the loot and
			// the other buildings in the response are applied.
			GameState.CreatePlayerBuildingUnitInventory(building);
			GameState.CreatePlayerBuildingCrystalInventory(building);
			
			GameState.EvaluatePlayerLoot(upgradeRes.crystalLoot);
            GameState.UpdatePlayerBuildings(upgradeRes.buildings);

			if(currentPremiumAmount > 0){
				GameState.Player.DAO.powerCore -= currentPremiumAmount;
				currentPremiumAmount = 0;
			}

            PlayerStats.ActiveInstance.UpdateResources();

            // An unchanged template means a resource was paid but the level did not change. The
            // final row unlocks once the counter reaches zero, for example after the last of three
            // rows.
            if (oldTemplate == newTemplate)
            {
                finalAction.SetEnabled(baseResourcesToDo == 0);
                return;
            }

            // When the level changes and a prefab exists, the old view is killed and a new one
            // takes its parent and local position. The camera then returns to the home base and a
            // new building context opens.
            if (building.View != null && newPrefab != null)
            {
                var oldParent = building.View.transform.parent;
                var oldPos = building.View.transform.localPosition;
                
                building.View.GetComponent<BuildingView>().Kill();
                
                var i = GameObject.Instantiate(newPrefab) as GameObject;
                
                i.GetComponent<BuildingView>().Initialize(building);
                building.View = i;
                i.transform.parent = oldParent;
                i.transform.localPosition = oldPos;

                
    			Transform homeBase = HomeBase.PlayerHomeBase.transform;
    			DistanceCamera cam = Camera.main.GetComponent<DistanceCamera>();
    			
    			
				cam.SwitchToCamMode(homeBase.transform, cam.ModeBase, HomeBase.PlayerHomeBase.HomePlanet.OrbitRotation, 0, false, false);

				BuildingContext.create(building, true);

                JJAbramsFlare.Create(i);
                OnscreenMessages.ActiveInstance.Enqueue(StringDB.Get(294).Replace("[NAME]",building.Template.Name).Replace("[LEVEL]",building.Template.Level.ToString()), OnscreenMessages.ActiveInstance.greenColor, false);
            }
        }
        else
        {
            Debug.LogError("server responded with errorcode: " + upgradeRes.ErrorCode);
        }
		// Also reached on error, so a refused request does not leave its premium amount to be
		// deducted later.
		currentPremiumAmount = 0;

    }
	
	/// <summary>
	/// Records the resting position where the show slide ends.
	/// </summary>
	void Awake()
	{
		ActiveInstance = this;
		targetPosition = transform.localPosition;
		startPosition = targetPosition;
		startPosition.y -= 5.3f;
	}

	void setupStats(BuildingTemplate current, BuildingTemplate next)
	{
		StatCombo.create(statComboPosition, building, null, 1);
	}

    /// <summary>
    /// Each resource the next level costs gets a copy of the hidden ActionPrefab row, placed 0.75
    /// units below the one before. A row is marked done when its currency's bit is set in
    /// build_status, and counted in baseResourcesToDo when it is not. With banana and iron costs
    /// and banana paid, two rows are made and the counter is 1. The energy row then sits 1.5 units
    /// below the first row and stays disabled.
    /// </summary>
    public void Setup(Building selection)
    {
    	DeckHintCarrier.SetActive(selection.Template.TypeID == BuildingTypes.SpaceCarrier);
    	DeckHintHangar.SetActive(selection.Template.TypeID == BuildingTypes.Hangar);

        building = selection;
        transform.parent = PrefabLibrary.ActiveInstance.ParentGuiBottomRight;
        transform.localPosition = Vector3.zero;

        BuildingTemplate next = TemplateDB.GetNextLevelBuildingTemplate(selection.Template);

        setupStats(selection.Template, next);

        ActionPrefab.gameObject.SetActive(false);
        winTitle.Setup(selection.Template.Level, selection.Template.Name);
        // next is used without a null check, so Setup expects a building that has a further level.
        winSubTitle.text = StringDB.Get(119).Replace("[LEVEL]", next.Level.ToString());
	    
	    // SETUP Upgradeable Resources to build...
        Vector3 startPos = ActionPrefab.gameObject.transform.position;
	    
	    if(next.CostBanana > 0){
	    	UpgradeActionPrefab b = Instantiate(ActionPrefab) as UpgradeActionPrefab;
	    	bool isDone = BitMaskOp.AreAnySet(building.DAO.build_status, (int)Currencies.Banana); 
			b.setUp(Currencies.Banana, next.CostBanana, isDone, StringDB.getUpgradeFlavourString(building.ID,Currencies.Banana));
			b.gameObject.SetActive(true);
			b.gameObject.transform.position = startPos;
	    	b.gameObject.transform.parent = ActionPrefab.gameObject.transform.parent;
	        startPos.y -= .75f;
	        if(!isDone) baseResourcesToDo++;
	    }
	    
	    if(next.CostOxygen > 0){
	    	UpgradeActionPrefab b = Instantiate(ActionPrefab) as UpgradeActionPrefab;
	    	bool isDone = BitMaskOp.AreAnySet(building.DAO.build_status, (int)Currencies.Oxygen); 
			b.setUp(Currencies.Oxygen, next.CostOxygen, isDone, StringDB.getUpgradeFlavourString(building.ID,Currencies.Oxygen));
			b.gameObject.SetActive(true);
			b.gameObject.transform.position = startPos;
	    	b.gameObject.transform.parent = ActionPrefab.gameObject.transform.parent;
	        startPos.y -= .75f;
	        if(!isDone) baseResourcesToDo++;
	    }
	    
	    if(next.CostIron > 0){
	    	UpgradeActionPrefab b = Instantiate(ActionPrefab) as UpgradeActionPrefab;
	    	bool isDone = BitMaskOp.AreAnySet(building.DAO.build_status, (int)Currencies.Iron); 
			b.setUp(Currencies.Iron, next.CostIron, isDone, StringDB.getUpgradeFlavourString(building.ID,Currencies.Iron));
			b.gameObject.SetActive(true);
			b.gameObject.transform.position = startPos;
	    	b.gameObject.transform.parent = ActionPrefab.gameObject.transform.parent;
	        startPos.y -= .75f;
	        if(!isDone) baseResourcesToDo++;
	    }
	    
	    // Jewel costs are paid and tracked as the Premium currency.
	    if(next.CostJewels > 0){
	    	UpgradeActionPrefab b = Instantiate(ActionPrefab) as UpgradeActionPrefab;
	    	bool isDone = BitMaskOp.AreAnySet(building.DAO.build_status, (int)Currencies.Premium); 
			b.setUp(Currencies.Premium, next.CostJewels, isDone, StringDB.getUpgradeFlavourString(building.ID,Currencies.Premium));
			b.gameObject.SetActive(true);
			b.gameObject.transform.position = startPos;
	    	b.gameObject.transform.parent = ActionPrefab.gameObject.transform.parent;
	        startPos.y -= .75f;
	        if(!isDone) baseResourcesToDo++;
	    }
	    
	    // FINAL UPGRADE
	    
	    finalAction = Instantiate(ActionPrefab) as UpgradeActionPrefab;
	    finalAction.setUp(Currencies.Energy, next.CostEnergy, false, StringDB.Get(352));
		finalAction.gameObject.SetActive(true);
		finalAction.gameObject.transform.position = startPos;
    	finalAction.gameObject.transform.parent = ActionPrefab.gameObject.transform.parent;
        startPos.y -= .75f;
        finalAction.SetEnabled (baseResourcesToDo == 0);

	}

    public void remove() { destroy(); }
    public void destroy()
    {
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    public static WinLevelupBuilding create(Building selection)
    {
        WinLevelupBuilding win = Instantiate(PrefabLibrary.ActiveInstance.WinLevelupBuilding) as WinLevelupBuilding;
        win.Setup(selection);
        return win;
    }
    
    private void closeContext(){
	    BuildingContext.removeCurrent();
    }
    
    void OnEnable()
    {
        CloseButton.OnClick += hide;
    }

    /// <summary>
    /// Any disable, including hide and deactivate, destroys the window, so a hidden window cannot
    /// be shown again.
    /// </summary>
    void OnDisable()
    {
        CloseButton.OnClick -= hide;
		remove();
    }
}
