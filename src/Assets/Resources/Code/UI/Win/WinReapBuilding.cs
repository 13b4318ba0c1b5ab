/*
 * Shows a resource building's stock as NumReapPacks equal-sized collectible icons and sends a grab
 * command to the server for each icon the player collects. Setup computes the buffed capacity and
 * the chunk size. updateStorageFillState compares the player's free storage with one chunk to mark
 * the icons and to choose which description to show. Only one grab is sent at a time: later
 * collects queue their amounts in collectQueue, and each server reply sends the next queued amount
 * if it still fits, or otherwise drops the queue and rebuilds the icons. A one-second timer in
 * Update redraws the fill gauge.
 */
using UnityEngine;
using System.Collections.Generic;

public class WinReapBuilding : MonoBehaviour {
	
	/// <summary>
	/// Number of icons per building; the buffed capacity is split into this many equal chunks.
	/// </summary>
	public static int NumReapPacks = 8;
    public static WinReapBuilding ActiveInstance { get; private set;}

    public LevelAndNameCombo title;
    public tk2dTextMesh TabSubtext;
	public tk2dTextMesh Description;
	public tk2dTextMesh StorageFullDesc;
    public tk2dUIItem CloseButton;
    public CollectibleResourceIcon[] Collectibles;
    public MultiResourceIcon ResIcon;
    public tk2dSlicedSprite LevelupButtonBg;
    public tk2dTextMesh LevelupLabel;
    public tk2dUIItem LevelupButton;
    
    [Header("fillgauge")]
    public tk2dUIProgressBar fillBar;
    public tk2dTextMesh fillCurrentText;
    public tk2dTextMesh fillMaxText;
    public tk2dBaseSprite fillgaugeBg;
    
    private Building building;
    /// <summary>
    /// Amount held by each icon; for example, capacity 1000 with a 0.2 crystal buff gives 1200, and
    /// 1200 / 8 = 150.
    /// </summary>
    int chunkSize;
	float buffedCapacity;
	
	float lastGaugeUpdate;
	
	/// <summary>
	/// Free space in the player's storage for this resource, recomputed after each reply.
	/// </summary>
	int storageLeft;
	
	CollectibleResourceIcon currentCollectibleResourceIcon;
	
	/// <summary>
	/// True while a grab command is waiting for its reply.
	/// </summary>
	bool commandBuffered;
	/// <summary>
	/// Amounts from collects made while a command was pending, sent one per reply in the order they
	/// were added.
	/// </summary>
	List<int> collectQueue = new List<int>();
	
    void Awake() {
        ActiveInstance = this;
		
		StorageFullDesc.text = StringDB.Get(131);
		
		// create reuses the existing instance, so the grab handler is registered once per window
		// here.
		CommandProcessor.RegisterCallback(typeof(ClientCmdBuildingGrabResp), this.GrabResponseCallback, this);
    }
    
    public void show() {
        gameObject.SetActive(true);
		
		BuildingMarker.ShowAll(false);
    }
    
    public void hide() {
        gameObject.SetActive(false);
		
		BuildingMarker.ShowAll(true);
    }
    
	
	public void Setup(Building selection) {
		building = selection;
				
		transform.parent = PrefabLibrary.ActiveInstance.ParentGuiBottomRight;
		transform.localPosition = Vector3.zero;
				
		title.Setup(selection.Template.Level, selection.Template.Name);
		
		
		int amount = building.ResourceAmount;
		buffedCapacity = building.Template.Capacity + building.Template.Capacity * building.GetCrystalBuffValue( Properties.ResourceCapacity);
		chunkSize = (int)(buffedCapacity / NumReapPacks);
		
		// An icon is available while the remaining amount still covers a full chunk; for example,
		// 400 with chunks of 150 makes the first two available and the rest not.
		foreach (CollectibleResourceIcon icon in Collectibles) {
			
			icon.Setup((int)building.Template.ResourceType, chunkSize, (amount >= chunkSize));
			
			
			amount -= chunkSize;
		}
	
		if (building.Template.ResourceType == Currencies.Banana) {
            TabSubtext.text = StringDB.Get(128);
            Description.text = StringDB.Get(143);
        }
		else if (building.Template.ResourceType == Currencies.Iron) {
            TabSubtext.text = StringDB.Get(130);
            Description.text = StringDB.Get(144);
        }
		else if (building.Template.ResourceType == Currencies.Oxygen) {
            TabSubtext.text = StringDB.Get(129);
            Description.text = StringDB.Get(145);
        }
		
		updateStorageFillState();
		
		show();
        
        ResIcon.setUp(building.Template.ResourceType);
        
        LevelupButtonBg.color = ResIcon.ResourceColor;
        LevelupLabel.color = ResIcon.ResourceColor;
        LevelupLabel.text = StringDB.Get(254);
        
        fillMaxText.color = ResIcon.ResourceColor;
        fillCurrentText.color = ResIcon.ResourceColor;
        fillgaugeBg.color = ResIcon.ResourceColor;
        
        fillMaxText.text = "max. "+(int)buffedCapacity;
        
        fillBar.clippedSpriteBar.color = ResIcon.DimResourceColor;
	}
	
	void Update() {
		// The gauge and the current amount are redrawn at most once per second.
		if (Time.time - lastGaugeUpdate > 1.0f) {
			lastGaugeUpdate = Time.time;
			fillBar.Value = building.ResourceAmount / buffedCapacity;
			fillCurrentText.text = building.ResourceAmount.ToString();
		}
	}
	
	private void updateStorageFillState() {
		
		GameState.StorageState storages;
		// Only banana, iron and oxygen have player storage; any other resource type returns and
		// leaves the icons unchanged.
		if (building.Template.ResourceType == Currencies.Banana) storages = GameState.CurrentPlayerBanana;
		else if (building.Template.ResourceType == Currencies.Iron) storages = GameState.CurrentPlayerIron;
		else if (building.Template.ResourceType == Currencies.Oxygen) storages = GameState.CurrentPlayerOxygen;
		else return;

			
			storageLeft = storages.TotalCapacity - storages.TotalFill;
			bool enough = (storageLeft >= chunkSize);
			
			foreach (CollectibleResourceIcon icon in Collectibles) {
			
				icon.SetStorageEnough( enough );
			}
			
			// When some free space is left but less than one chunk, and the building holds at
			// least that much, the first icon is rebuilt to collect just the free space; for
			// example, 40 free, chunk 150 and stock 300 give a 40 icon.
			if (building.ResourceAmount > 0 && building.ResourceAmount >= storageLeft && storageLeft > 0 && storageLeft < chunkSize) {
				storageLeft = Mathf.Min(storageLeft, building.ResourceAmount); 
				Collectibles[0].Setup((int)building.Template.ResourceType, storageLeft, true);
			}
			
			
			
			StorageFullDesc.gameObject.SetActive(!enough);
			Description.gameObject.SetActive(enough);
		// Sends the oldest queued amount only if it fits in the free space. Otherwise the whole
		// queue is dropped and, if the window is visible, Setup rebuilds the icons from current
		// data.
		if (storageLeft > 0 && collectQueue.Count > 0 && collectQueue[0] <= storageLeft)  {
		
			int amount = collectQueue[0];
			collectQueue.RemoveAt(0);
			ServerQueue.PushToServer(new ServerCmdBuildingGrab(building.ID, amount));
			commandBuffered = true;
		} else if (collectQueue.Count > 0) {
			collectQueue.Clear();
			if (gameObject.activeInHierarchy) Setup(building);
		}
		
		// Zero makes Update redraw the gauge on its next frame.
		lastGaugeUpdate =0;
			
	}
	

	
	public void Collect(CollectibleResourceIcon collectibleResourceIcon) {
		
		currentCollectibleResourceIcon =  collectibleResourceIcon;
		// The icon is hidden and loot is dropped immediately, before the server answers.
		currentCollectibleResourceIcon.setInactive();
		
		LootDropper.ActiveInstance.DropLoot(collectibleResourceIcon.resourceType, collectibleResourceIcon.amount, 1);
		
		if (!commandBuffered) {
			ServerQueue.PushToServer(new ServerCmdBuildingGrab(building.ID, collectibleResourceIcon.amount));
			commandBuffered = true;
		} else {
			collectQueue.Add(collectibleResourceIcon.amount);
		}
	}
	
	
    private void GrabResponseCallback(BaseClientCmd command, UnityEngine.Object parameter) {
		ClientCmdBuildingGrabResp cmd = command as ClientCmdBuildingGrabResp;
        
		// Cleared before updateStorageFillState runs, which may send the next queued amount and
		// set the flag again.
		commandBuffered = false;
		
		if (cmd.ErrorCode == (int)ErrorCode.NoError) {

			GameState.UpdatePlayerBuildings(cmd.buildings);
			
			updateStorageFillState();
			 
			PlayerStats.ActiveInstance.UpdateResources();
		} else {
			Debug.LogError("The server has sent error code " + cmd.ErrorCode + " while some resources were grabbed! (Buildings: " + cmd.buildings + ", command ID: " + cmd.ID + ") Ignoring. (Kim T.)");
		}
	}
	
	


	
	public static void create(Building selection) {
		// Reuses the existing window if there is one and only reruns Setup for the new building.
		if (ActiveInstance == null)
			ActiveInstance = (WinReapBuilding) Instantiate(PrefabLibrary.ActiveInstance.WinReapBuilding);
		
		ActiveInstance.Setup(selection);
	}
	 
	
    void onCloseButtonClicked() {
        hide();
        
        BuildingContext.ActiveInstance.collapseTitlebar();
    }
    
    void upgradeStorage() {
    	hide();
    	
    	BuildingUtil.UpgradeStorageRemote(building.Template.ResourceType);
    }
	

    
    void OnEnable() {
        CloseButton.OnClick += onCloseButtonClicked;	
        LevelupButton.OnClick += upgradeStorage;
        
        // Enabling discards any queue and pending flag left from an earlier showing.
        collectQueue.Clear();
        commandBuffered = false;
    }
    
    void OnDisable() {
        CloseButton.OnClick -= onCloseButtonClicked;
        LevelupButton.OnClick -= upgradeStorage;
    }
}
