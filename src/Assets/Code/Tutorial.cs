/*
 * Runs a scripted, step-by-step tutorial on top of the game's normal UI. Each step method first
 * calls clearAllNexts, then sets the description text, places the click marker on a 3D building or
 * a GUI control, and subscribes the next step to either NextButton or the marker's
 * ClickPointTrigger. Most steps move forward by simulating the click the player just made on the
 * real button, so the game performs the action itself. Start loads the texts and, when a network
 * connection is open, checkTutorialState picks the entry step from player level, buildings,
 * campaign chapter, units and the persisted "tutorialState" value. Server responses for unit
 * moves, battle end and crystal fusion arrive through CommandProcessor callbacks, coroutines poll
 * window state, and clearTutorial resets the static blocking flags that the steps set on this and
 * other classes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Tutorial : MonoBehaviour {
	/// <summary>
	/// Set true when checkTutorialState starts a tutorial path. Cleared by clearTutorial,
	/// StepCampaign_d and the successful battle-end callback.
	/// </summary>
	public static bool BlockMainMenu = false;
    /// <summary>
    /// Phase marker written by this class: 0 when no tutorial runs or after clearTutorial, 1 for
    /// the introduction and building steps, 2 for fleet, 3 for carrier, 4 from StepCampaign_a on.
    /// The crystal phases leave it unchanged.
    /// </summary>
    public static int TutorialState = 0;
	/// <summary>
	/// Assigned in Start, so it refers to the last Tutorial whose Start ran.
	/// </summary>
	public static Tutorial ActiveInstance {get; private set;}

	public ChatterText  Description;
	public TutorialClickPoint ClickMarker;
	/// <summary>
	/// These two controls are the only inputs that advance the tutorial. Each step subscribes
	/// exactly one next step to one of them, after clearAllNexts has removed all earlier handlers.
	/// </summary>
	public tk2dUIItem ClickPointTrigger,NextButton;
	public GameObject graphics,monkey;
	/// <summary>
	/// Oscillates during the hangar step and the crystal inventory step, at the same offset that is
	/// passed to the click marker there. StepCampaign_a and the fuse-button coroutine stop it
	/// again.
	/// </summary>
	public BaseAnimator CarrierSwiper;
	
	// tutorial texts
	private string a_introduction,b_select_center,b_select_centerBuild,b_buildingsDone,
	c_buildFleet,c_select_fleetBuild,c_select_fleetBuildButton,c_fleet_constructed,
	d_select_carrier,d_select_fleetbutton,d_move_units,
	e_campaign_goworld,e_campaign_clickplanet,e_campaign_clickbase,e_campaign_startfight,e_campaign_watchfight,
	f_crystals_a,f_crystals_b,e_campaign_homebutton,f_crystals_c,f_crystals_d,f_crystals_e,
	g_slotting_a,g_slotting_b,g_slotting_c,g_slotting_d,g_slotting_e;
	
	/// <summary>
	/// Set in StepCampaign_b so that StepCampaign_c can simulate a click on the same icon the
	/// marker was placed on.
	/// </summary>
	private PlanetIcon campaignPlanetIcon;
	/// <summary>
	/// Set in StepCampaign_c for the same reason; StepCampaign_d clicks its Trigger.
	/// </summary>
	private BaseIcon firstCampaignbase;
	
	void Start () {
		// The graphics stay hidden until a step calls show().
		graphics.SetActive(false);
		// Every text is looked up once by numeric id and then reused by the steps.
		a_introduction = StringDB.Get(320);
		b_select_center = StringDB.Get(321);
		b_select_centerBuild = StringDB.Get(322);
		b_buildingsDone = StringDB.Get(323);
		c_buildFleet = StringDB.Get(324);
		c_select_fleetBuild = StringDB.Get(325);
		c_select_fleetBuildButton = StringDB.Get(326);
		c_fleet_constructed = StringDB.Get(327);
		d_select_carrier = StringDB.Get(328);
		d_select_fleetbutton = StringDB.Get(329);
		d_move_units = StringDB.Get(330);
		e_campaign_goworld = StringDB.Get(331);
		e_campaign_clickplanet = StringDB.Get(332);
		e_campaign_clickbase = StringDB.Get(333);
		e_campaign_startfight = StringDB.Get(334);
		e_campaign_watchfight = StringDB.Get(335);
		e_campaign_homebutton = StringDB.Get(338);
		f_crystals_a = StringDB.Get(336);
		f_crystals_b = StringDB.Get(337);
		f_crystals_c = StringDB.Get(339);
		f_crystals_d = StringDB.Get(340);
		f_crystals_e = StringDB.Get(341);
		g_slotting_a = StringDB.Get(342);
		g_slotting_b = StringDB.Get(343);
		g_slotting_c = StringDB.Get(344);
		g_slotting_d = StringDB.Get(345);
		g_slotting_e = StringDB.Get(346);

		ActiveInstance = this;
		
		// With no open connection no check runs, and the object stays as set up above, with its
		// graphics hidden.
		if (NetworkConnection.IsOpen()) {
			checkTutorialState();
		}
	}
		
	// checking if tutorial needs to be displayed
	private void checkTutorialState() {
		// Read before clearTutorial runs, because clearTutorial writes 0 to the same key. The
		// value read here is needed for the crystal resume cases further down.
		int tutState = ValueStore.ReadInt("tutorialState",0);
		clearTutorial();
		// Messages stay blocked while the check runs. The level exit below releases them, and so
		// does clearTutorial.
		OnscreenMessages.BlockMessages = true;
		
		TutorialState = 0;
		BlockMainMenu = false;
		
		// Players above level 2 never see the tutorial. At level 3, for example, the method
		// returns here with TutorialState 0 and messages unblocked.
		if (GameState.Player.CalculateLevel() > 2) {
			OnscreenMessages.BlockMessages = false;
			return;
		}

		TutorialState = 1;
		PlayerStats.ActiveInstance.SetInteractionEnabled(false);
		GuiMain.ActiveInstance.mainMenu.gameObject.SetActive(false);
	
		// Without an iron mine the building phase is unfinished, so the tutorial restarts from the
		// introduction after a half-second Invoke.
		Building metalMine = GameState.Player.FindFirstBuildingOfType(BuildingTypes.IronMine);
		if (metalMine == null) {
			TutorialState = 1;
			BuildingContext.SetBlocked(true);
			Invoke("StepIntroduction",0.5f);
			Soundman.ActiveInstance.ChangeMusicVolumeTo(1f);
			Soundman.ActiveInstance.ChangeFxVolumeTo(1f);
			BlockMainMenu = true;
			return; // start tutorial
		}

		int playerPhase = GameState.Player.CampaignChapter;
		int enemyPhase = GameState.Player.CampaignChapterOpponent;
		// When both chapters are 1 the route follows progress. With no units it goes to the fleet
		// steps. With units but an empty carrier it goes to the carrier steps. With units already
		// on the carrier it goes straight to StepCampaign_a.
		if (playerPhase == 1 && enemyPhase == 1) {
			Soundman.ActiveInstance.ChangeMusicVolumeTo(1f);
			Soundman.ActiveInstance.ChangeFxVolumeTo(1f);
			if (GameState.Player.Units.Count == 0) {
				TutorialState = 2;
				BuildingContext.SetBlocked(true);
				BlockMainMenu = true;
				Invoke("StepFleet_a",0.5f);
				OnscreenMessages.BlockMessages = true;
				return; // start tutorial
			} else if (GameState.Player.Units.Count > 0) {
				BuildingUnitInventory carrierInv = GameState.FetchPlayerBuildingUnitInventory(GameState.Player.SpaceCarrier.ID);
				TutorialState = 3;
				BlockMainMenu = true;
				if (carrierInv.GetCount() == 0) {
					Invoke("StepCarrier_a",0.5f);
				} else {
					StepCampaign_a();
				}
				return; // start tutorial
			} 
		}

		ValueStore.WriteInt("tutorialState",tutState); // clearTutorial reset it; kept until the step is done
		// Only the two crystal phases resume from the saved value. Any other value, such as 0,
		// ends in clearTutorial, which writes 0 again.
		if (tutState == needs_crystalfusion) {
			StepCrystals_a();
			return;
		} else if (tutState == needs_crystalslotting) {
			StepCrystalSlotting_a();
			return;
		} else {
			clearTutorial();
			return;
		}
		
	}
	
	/// <summary>
	/// Lifts the restrictions the steps can set: player stats and context interaction, the
	/// building-context block, the main menu, the icon blocks and the message block. It also hides
	/// the marker and this object, removes all step handlers and resets the saved state to 0.
	/// StepCrystalSlotting_e uses it as the final Next handler.
	/// </summary>
	private void clearTutorial() {
		TutorialState = 0;
		PlayerStats.ActiveInstance.SetInteractionEnabled(true);
		// ActiveInstance can be null when no building context is open, so it is only touched when
		// present.
		if (BuildingContext.ActiveInstance != null) {
			BuildingContext.ActiveInstance.interactionEnabled=true;
		}
		BuildingContext.SetBlocked(false);
		BuildingContext.removeCurrent();
		
		GuiMain.ActiveInstance.mainMenu.gameObject.SetActive(true);	
		GuiMain.ActiveInstance.mainMenu.SetInteractionEnabled(true);
		gameObject.SetActive(false);

		ClickMarker.hide();
		clearAllNexts();
		BlockMainMenu = false;
		BaseIcon.BlockInteraction = false;
		PlanetIcon.BlockInteraction = false;
		OnscreenMessages.BlockMessages = false;
		ValueStore.WriteInt("tutorialState",0);
		BuildingMarker.UpdateAll(false);
	}
	
	// *******************************************************************	
	
	public void OnBuildingConstructedDone() {
		// Advances whichever step is waiting on NextButton. In the build chain StepBuild_d,
		// StepBuild_f and StepBuild_h wait there, so a finished construction leads to StepBuild_e,
		// StepBuild_g or StepBuildDone.
		NextButton.SimulateClick();
	}
	
	public void OnUnitConstructedDone() {
		// Same forwarding for units. StepFleet_e leaves StepFleet_f waiting on NextButton.
		NextButton.SimulateClick();
	}

	// *******************************************************************

	#region BUILD
	
	// ************ Introduction	
	
	private void StepIntroduction() {
		UnityEngine.Debug.LogWarning("####### StepIntroduction");
		clearAllNexts();
		Description.setMessage(a_introduction);
	    // The introduction is the only build step that moves on by the Next button rather than a
	    // marker click.
	    NextButton.OnClick += StepBuild_a;
		NextButton.gameObject.SetActive(true);
		show();
	}
	
	// *********** Select building
	
	private void StepBuild_a() {
		UnityEngine.Debug.LogWarning("####### StepBuild_a");
		clearAllNexts();
		Description.setMessage(b_select_center);
		// The marker sits on the construction center's 3D view. Clicking the marker trigger opens
		// its context in StepBuild_b.
		Building building = GameState.Player.FindFirstBuildingOfType(BuildingTypes.ConstructionCenter);
		ClickMarker.showOn3dObject(building.View.transform); 
		ClickMarker.setBlocking(false,true);
        ClickPointTrigger.OnClick += StepBuild_b;
		NextButton.gameObject.SetActive(false);
	}
	
	// ************ Open BuildingContext
	
	private void StepBuild_b() {
		UnityEngine.Debug.LogWarning("####### StepBuild_b");
		clearAllNexts();
		Description.setMessage(b_select_centerBuild);
		BuildingContext.SetBlocked(false); // allow my js stuff to open the context
		Building building = GameState.Player.FindFirstBuildingOfType(BuildingTypes.ConstructionCenter);
		BuildingContext.create(building,true);
		// The block is lifted only for this one create call and restored at once, so the blocked
		// state set at tutorial start holds for the rest of the step.
		BuildingContext.SetBlocked(true);
		// Context interaction stays off. The marker over FunctionButton is the only way forward,
		// and StepBuild_c presses that button itself.
		BuildingContext.ActiveInstance.SetInteractionEnabled(false);
		ClickMarker.showOnGuiObject(BuildingContext.ActiveInstance.FunctionButton.transform,1);
		ClickMarker.setBlocking(false,true);
        ClickPointTrigger.OnClick += StepBuild_c;
		NextButton.gameObject.SetActive(false);
	}
	
	// ************ Open build window
	
	private void StepBuild_c() {
		UnityEngine.Debug.LogWarning("####### StepBuild_c");
		clearAllNexts();
		Description.setMessage(".....................................................................");
		// Interaction is switched on only around the simulated click and switched off again
		// straight after, so the context stays locked while the build window opens.
		BuildingContext.ActiveInstance.SetInteractionEnabled(true);
		BuildingContext.ActiveInstance.FunctionButton.SimulateClick();
		BuildingContext.ActiveInstance.SetInteractionEnabled(false);	
		ClickMarker.hide();
		// The marker goes on the first card's confirm button while the card's build button is
		// clicked for the player. The next marker click therefore confirms that card.
		ClickMarker.showOnGuiObject(WinConstructBuilding.ActiveInstance.Cards[0].BuildConfirmbutton.transform,1,0.53f,-0.36f);
		WinConstructBuilding.ActiveInstance.Cards[0].Buildbutton.SimulateClick();
		gameObject.SetActive(false);		
		
		Building oxyConverter = GameState.Player.FindFirstBuildingOfType(BuildingTypes.OxygenConverter);
		Building foodMaker = GameState.Player.FindFirstBuildingOfType(BuildingTypes.BananaGreenhouse);
		Building metalMine = GameState.Player.FindFirstBuildingOfType(BuildingTypes.IronMine);

		// Chooses where the construction chain starts from the first missing building, in the
		// order converter, greenhouse, mine. With a converter already built and no greenhouse, for
		// example, the chain starts at StepBuild_f and skips StepBuild_d and StepBuild_e. If all
		// three exist, no handler is subscribed.
		if (oxyConverter == null) {
			ClickPointTrigger.OnClick += StepBuild_d;
		} else if (foodMaker == null) {
			ClickPointTrigger.OnClick += StepBuild_f;
		} else if (metalMine == null) {
			ClickPointTrigger.OnClick += StepBuild_h;
		}
	}
	
	// ************ Construct Building, then construct next building (start chain)
	
	private void StepBuild_d() {
		UnityEngine.Debug.LogWarning("####### StepBuild_d");
		clearAllNexts();
		Description.setMessage(".............................");
		// Confirms the first card, which starts construction. StepBuild_e then waits on
		// NextButton, which OnBuildingConstructedDone clicks.
		WinConstructBuilding.ActiveInstance.Cards[0].BuildConfirmbutton.SimulateClick();
		ClickMarker.hide();
		gameObject.SetActive(false);
		
	    NextButton.OnClick += StepBuild_e;
	}
	
	private void StepBuild_e() {
		UnityEngine.Debug.LogWarning("####### StepBuild_e");
		clearAllNexts();
		
		Description.setMessage("....................");
		// Prepares the next card the same way as StepBuild_c: its build button is clicked and the
		// marker waits on the confirm button.
		ClickMarker.showOnGuiObject(WinConstructBuilding.ActiveInstance.Cards[0].BuildConfirmbutton.transform,1,0.53f,-0.36f);
		WinConstructBuilding.ActiveInstance.Cards[0].Buildbutton.SimulateClick();
		gameObject.SetActive(false);
		
        ClickPointTrigger.OnClick += StepBuild_f;
	}
	
	private void StepBuild_f() {
		UnityEngine.Debug.LogWarning("####### StepBuild_f");
		clearAllNexts();
		Description.setMessage("............................................");
		// Same pattern as StepBuild_d: confirm, then wait for the construction-done click on
		// NextButton before StepBuild_g.
		WinConstructBuilding.ActiveInstance.Cards[0].BuildConfirmbutton.SimulateClick();
		ClickMarker.hide();
		gameObject.SetActive(false);
		
		NextButton.OnClick += StepBuild_g;
	}
	
	private void StepBuild_g() {
		UnityEngine.Debug.LogWarning("####### StepBuild_g");
		clearAllNexts();
		
		Description.setMessage("............................................");
		ClickMarker.showOnGuiObject(WinConstructBuilding.ActiveInstance.Cards[0].BuildConfirmbutton.transform,1,0.53f,-0.36f);
		WinConstructBuilding.ActiveInstance.Cards[0].Buildbutton.SimulateClick();
		gameObject.SetActive(false);
		
		ClickPointTrigger.OnClick += StepBuild_h;
	}
	
	private void StepBuild_h() {
		UnityEngine.Debug.LogWarning("####### StepBuild_h");
		clearAllNexts();	

		Description.setMessage("............................................");
		WinConstructBuilding.ActiveInstance.Cards[0].BuildConfirmbutton.SimulateClick();
		ClickMarker.hide();
		gameObject.SetActive(false);

		// Completion of the last construction leads to StepBuildDone.
		NextButton.OnClick += StepBuildDone;
	}
	
	// ************ Done

	private void StepBuildDone() {
		UnityEngine.Debug.LogWarning("####### StepBuildDone");
		clearAllNexts();
		
		// Closes the build window and the context. interactionEnabled is restored before
		// removeCurrent, in the same order used by clearTutorial and StepCampaign_a.
		WinConstructBuilding.ActiveInstance.hide();
		if (BuildingContext.ActiveInstance != null) {
			BuildingContext.ActiveInstance.interactionEnabled=true;
		}
		BuildingContext.removeCurrent();
		
		Description.setMessage(b_buildingsDone);
		ClickMarker.hide();
		
		gameObject.SetActive(true);
		NextButton.gameObject.SetActive(true);
	    NextButton.OnClick += StepFleet_a;
	}
	#endregion

	#region FLEET
	// ************ start ship build
	
	private void StepFleet_a() {
		UnityEngine.Debug.LogWarning("####### StepFleet_a");
		clearAllNexts();
		ClickMarker.hide();
		Description.setMessage(c_buildFleet);
		gameObject.SetActive(true);
	    NextButton.OnClick += StepFleet_b;
		show();
		// checkTutorialState also calls this step directly through Invoke when a mine exists but
		// there are no units. For that reason it activates the object and shows the graphics
		// itself.
		BuildingContext.SetBlocked(true);
	}
	
	private void StepFleet_b() {
		UnityEngine.Debug.LogWarning("####### StepFleet_b");
		clearAllNexts();
		Description.setMessage(c_select_fleetBuild);
		BuildingContext.SetBlocked(true);
		Building building = GameState.Player.FindFirstBuildingOfType(BuildingTypes.Shipyard);
		ClickMarker.showOn3dObject(building.View.transform); 
		ClickMarker.setBlocking(false,true);
        ClickPointTrigger.OnClick += StepFleet_c;
		NextButton.gameObject.SetActive(false);
	}
	
	private void StepFleet_c() {
		UnityEngine.Debug.LogWarning("####### StepFleet_c");
		clearAllNexts();
		Description.setMessage(c_select_fleetBuildButton);
		BuildingContext.SetBlocked(false); // allow my js stuff to open the context
		Building building = GameState.Player.FindFirstBuildingOfType(BuildingTypes.Shipyard);
		BuildingContext.create(building,true);
		BuildingContext.SetBlocked(true);
		BuildingContext.ActiveInstance.SetInteractionEnabled(false);
		ClickMarker.showOnGuiObject(BuildingContext.ActiveInstance.FunctionButton.transform,1);
		ClickMarker.setBlocking(false,true);
        ClickPointTrigger.OnClick += StepFleet_d;
		NextButton.gameObject.SetActive(false);
	}
	
	private void StepFleet_d() {
		UnityEngine.Debug.LogWarning("####### StepFleet_d");
		// Opens the unit window first, then hands over to StepFleet_d2. StepFleet_f reuses
		// StepFleet_d2 for each further unit.
		BuildingContext.ActiveInstance.SetInteractionEnabled(true);
		BuildingContext.ActiveInstance.FunctionButton.SimulateClick();
		BuildingContext.ActiveInstance.SetInteractionEnabled(false);
		
		StepFleet_d2();
	}
	
	private void StepFleet_d2() {
		UnityEngine.Debug.LogWarning("####### StepFleet_d2");
		clearAllNexts();
		Description.setMessage(".........................................................................");
		ClickMarker.hide();
		
		gameObject.SetActive(false);
        ClickPointTrigger.OnClick += StepFleet_e;
		// The marker is placed on the first unit card's confirm button while that card's build
		// button is clicked for the player.
		ClickMarker.showOnGuiObject(WinConstructUnit.ActiveInstance.Cards[0].BuildConfirmbutton.transform,1,0.53f,-0.36f);
		WinConstructUnit.ActiveInstance.Cards[0].Buildbutton.SimulateClick();
	}
	
	private void StepFleet_e() {
		UnityEngine.Debug.LogWarning("####### StepFleet_e");
		clearAllNexts();
		Description.setMessage("............................................");
		ClickMarker.hide();
		NextButton.OnClick += StepFleet_f;
		
		// Confirms the unit. StepFleet_f waits on NextButton, which OnUnitConstructedDone clicks.
		WinConstructUnit.ActiveInstance.Cards[0].BuildConfirmbutton.SimulateClick();
		gameObject.SetActive(false);
	}
	
	private void StepFleet_f() {
		UnityEngine.Debug.LogWarning("####### StepFleet_f");
		clearAllNexts();
		// Loops back until at least two units exist. After the first unit Count is 1, so
		// StepFleet_d2 runs again. After the second Count is 2, and the fleet phase ends.
		if (GameState.Player.Units.Count < 2) {
			StepFleet_d2();
			return;
		}
		
		if (BuildingContext.ActiveInstance != null) {
			BuildingContext.ActiveInstance.interactionEnabled=true;
		}
		BuildingContext.removeCurrent();

		Description.setMessage(c_fleet_constructed);
		ClickMarker.hide();
		
		gameObject.SetActive(true);
		NextButton.gameObject.SetActive(true);
		NextButton.OnClick += StepCarrier_a;
		BuildingContext.SetBlocked(true);
		show();
	}
	#endregion
	
	#region CARRIER
	// *********************************** assign units to carrier
	
	private void StepCarrier_a() {
		UnityEngine.Debug.LogWarning("####### StepCarrier_a");
		clearAllNexts();
		Description.setMessage(d_select_carrier);
		// Checking the carrier is also the entry point from checkTutorialState when units exist
		// but the carrier is empty.
		Building building = GameState.Player.FindFirstBuildingOfType(BuildingTypes.SpaceCarrier);
		ClickMarker.showOn3dObject(building.View.transform);
		ClickMarker.setBlocking(false,true);
        ClickPointTrigger.OnClick += StepCarrier_b;
		NextButton.gameObject.SetActive(false);
		BuildingContext.SetBlocked(true);
		show();		
	}

	private void StepCarrier_b() {
		UnityEngine.Debug.LogWarning("####### StepCarrier_b");
		clearAllNexts();
		Description.setMessage(d_select_fleetbutton);
		BuildingContext.SetBlocked(false); // allow my js stuff to open the context
		Building building = GameState.Player.FindFirstBuildingOfType(BuildingTypes.SpaceCarrier);
		BuildingContext.create(building,true);
		BuildingContext.SetBlocked(true);
		ClickMarker.showOnGuiObject(BuildingContext.ActiveInstance.FunctionButton.transform,1);
		ClickMarker.setBlocking(false,true);
		BuildingContext.ActiveInstance.SetInteractionEnabled(false);
        ClickPointTrigger.OnClick += StepCarrier_c;
		NextButton.gameObject.SetActive(false);
	}
	
	private void showMonkey(bool b) {
			monkey.SetActive(b);
	}
	
	private void StepCarrier_c() {
		UnityEngine.Debug.LogWarning("####### StepCarrier_c");
		clearAllNexts();
		Description.setMessage(d_move_units);
		BuildingContext.ActiveInstance.SetInteractionEnabled(true);
		BuildingContext.ActiveInstance.FunctionButton.SimulateClick();
		BuildingContext.ActiveInstance.SetInteractionEnabled(false);	
		
		// The swiper below is placed at the same offset, (4.3, -1.25), that is given to the marker
		// here.
		ClickMarker.showOnGuiObject(WinHangar.ActiveInstance.leftTransform,1,4.3f,-1.25f);
		NextButton.gameObject.SetActive(false);
		showMonkey(false);
		
		CarrierSwiper.Oscillate = true;
		CarrierSwiper.basePosition = CarrierSwiper.position = new Vector3(4.3f,-1.25f,0);
		
		ClickMarker.setBlocking(false,false); // user should be able to press the left-scroll arrow
		WinHangar.ActiveInstance.ModifyForTutorial();

		BuildingContext.ActiveInstance.SetInteractionEnabled(false);
		
		// From here on, progress is driven by server responses to unit moves rather than by a
		// click. The handler is removed only after the carrier check in onAfterUnitSet passes.
		CommandProcessor.RegisterCallback(typeof(ClientCmdUnitSetResp), UnitSetOnCarrierResponseCallback, this);
	}
	
	private void UnitSetOnCarrierResponseCallback(BaseClientCmd command, UnityEngine.Object parameter) {
		// The inventories are compared 0.2 s after each response, not inside the callback.
		Invoke ("onAfterUnitSet",0.2f);
	}
	
	private void onAfterUnitSet() {
		BuildingUnitInventory carrierInv = GameState.FetchPlayerBuildingUnitInventory(GameState.Player.SpaceCarrier.ID);
		BuildingUnitInventory hangarInv = GameState.FetchPlayerBuildingUnitInventory(GameState.Player.GetFirstBuildingByTypeID(BuildingTypes.Hangar).ID);
		// Moves on only when the carrier holds more units than the hangar. If two units start in
		// the hangar: after one move the carrier has 1 and the hangar 1, so it keeps waiting;
		// after the second move the carrier has 2 and the hangar 0, so it deregisters and starts
		// the campaign.
		if (carrierInv.GetCount() > hangarInv.GetCount()) {
			CommandProcessor.DeregisterCallback(typeof(ClientCmdUnitSetResp), UnitSetOnCarrierResponseCallback);
			StepCampaign_a();
		}
	}
	
	#endregion
	
	#region CAMPAIGN
	// *********************************** go to campaign
	
	private void StepCampaign_a() {
		// Also reached directly from checkTutorialState when the carrier is already loaded, so the
		// context cleanup below may find nothing open.
		TutorialState = 4;
		clearAllNexts();
		UnityEngine.Debug.LogWarning("####### StepCampaign_a");
		NextButton.gameObject.SetActive(false);
		if (BuildingContext.ActiveInstance != null) {
			BuildingContext.ActiveInstance.interactionEnabled=true;
		}
		BuildingContext.removeCurrent();
		BuildingContext.SetBlocked(true);

		GuiMain.ActiveInstance.mainMenu.gameObject.SetActive(true);	
		// The main menu is shown but not interactive. The world button is reached only through the
		// marker, and StepCampaign_b clicks it.
		GuiMain.ActiveInstance.mainMenu.SetInteractionEnabled(false);
		ClickMarker.setBlocking(true,true);
		CarrierSwiper.Oscillate = false;
		ClickMarker.showOnGuiObject(GuiMain.ActiveInstance.mainMenu.ButtonWorld.transform,1.5f);
		ClickMarker.setBlocking(false,true);
		Description.setMessage(e_campaign_goworld);
		show();
		showMonkey(true);
		
        ClickPointTrigger.OnClick += StepCampaign_b;
	}
	
	private void StepCampaign_b() {
		UnityEngine.Debug.LogWarning("####### StepCampaign_b");
		clearAllNexts();
		PlayerStats.ActiveInstance.SetInteractionEnabled(false);
		DistanceCamera camControl = Camera.main.GetComponent<DistanceCamera>();
		// The world-map offsets are changed only around the simulated world-button click and are
		// reset to 0, along with the yaw, right after it.
		camControl.ModeWorldmap.horizontalOffset = -15000;
		camControl.ModeWorldmap.verticalOffset = -4000;

		GuiMain.ActiveInstance.mainMenu.SetInteractionEnabled(true);
		GuiMain.ActiveInstance.mainMenu.ButtonWorld.SimulateClick();
		GuiMain.ActiveInstance.mainMenu.SetInteractionEnabled(false);
		
		camControl.ModeWorldmap.horizontalOffset = 0;
		camControl.ModeWorldmap.verticalOffset = 0;
		camControl.PlanetYawRotation = 0;
		
		ClickMarker.setBlocking(false,true);
		PlanetIcon.BlockInteraction = true;

		CarrierSwiper.Oscillate = false;
		Description.setMessage(e_campaign_clickplanet);
		showMonkey(true);
		
		campaignPlanetIcon = null;
		// Takes the planet with CampaignIndex 0. If several match, the last one in
		// PlanetManager.Planets wins. With no match the tutorial ends.
		foreach (Planet p in PlanetManager.Planets) {
			if (p.CampaignIndex == 0) {
				campaignPlanetIcon = p.icon;
			}
		}
		
		if (campaignPlanetIcon != null) {
			ClickMarker.showOnGuiObject(campaignPlanetIcon.transform);
			ClickMarker.setBlocking(false,true);
			ClickPointTrigger.OnClick += StepCampaign_c;
		} else {
			clearTutorial();
		}
		
	}
	
	private void StepCampaign_c() {
		UnityEngine.Debug.LogWarning("####### StepCampaign_c");
		clearAllNexts();
		// The planet-icon block is lifted only for the simulated click and restored immediately.
		PlanetIcon.BlockInteraction = false;
		campaignPlanetIcon.trigger.SimulateClick();
		PlanetIcon.BlockInteraction = true;
		
		BaseIcon.BlockInteraction = true;
		// The first homebase of the planet the click just opened is the one the player is guided
		// to.
		firstCampaignbase = PlanetManager.ActiveInstance. CurrentPlanet.Homebases[0].Icon;
		ClickMarker.showOnGuiObject(firstCampaignbase.transform,1.5f);
		ClickMarker.setBlocking(false,true);		
		Description.setMessage(e_campaign_clickbase);
		ClickPointTrigger.OnClick += StepCampaign_d;
	}
	
	private void StepCampaign_d() {
		UnityEngine.Debug.LogWarning("####### StepCampaign_d");
		clearAllNexts();
		BaseIcon.BlockInteraction = false;

		// Same pattern for base icons: unblocked only for this click.
		firstCampaignbase.Trigger.SimulateClick();
		BaseIcon.BlockInteraction = true;
		showMonkey(false);
		
		Description.setMessage(e_campaign_startfight);
		ClickMarker.showOnGuiObject(BattleUi.ActiveInstance.ButtonStartBattle.transform,1.5f);
		ClickMarker.setBlocking(false,true);
		GuiMain.ActiveInstance.mainMenu.SetInteractionEnabled(false);
		BuildingContext.SetBlocked(true);
		BlockMainMenu = false;
		
		ClickPointTrigger.OnClick += StepCampaign_e;
	}
	
	private void StepCampaign_e() {
		UnityEngine.Debug.LogWarning("####### StepCampaign_e");
		clearAllNexts();
		// Starts the battle. The tutorial then waits for every unit card to be launched, either by
		// the player or by AutoDeployUnits.
		BattleUi.ActiveInstance.ButtonStartBattle.SimulateClick();
		
		ClickMarker.showOnGuiObject(WinBattleUnits.ActiveInstance.scrollArea.transform,1.5f,1,-2);
		ClickMarker.setBlocking(false,false); // user should be able to press unit cards
		GuiMain.ActiveInstance.mainMenu.gameObject.SetActive(false);	
		BattleUi.ActiveInstance.ButtonEndBattle.gameObject.SetActive(false);
		
		StartCoroutine(waitForAllUnitsDeployed());
		graphics.SetActive(false); // hide arrow during forced auto-deploying
		
		// Registered now so the battle result reaches BattleDoneResponseCallback. No click handler
		// is subscribed in this step.
		CommandProcessor.RegisterCallback(typeof(ClientCmdBattleEndResp), BattleDoneResponseCallback, this);
		Invoke("AutoDeployUnits",30f); // if player idles, force-deploy units
	}

	private void AutoDeployUnits() {
    // Launches the first card and reschedules itself one second later while cards remain. Assuming
    // each launch removes its card, three cards are launched at 30 s, 31 s and 32 s, and the call
    // at 33 s finds the list empty and stops.
    if (WinBattleUnits.ActiveInstance.Cards.Count > 0)
    {
        UnitBattleCard unit = WinBattleUnits.ActiveInstance.Cards[0].GetComponent<UnitBattleCard>();
        unit.Launchbutton.SimulateClick();
        Invoke("AutoDeployUnits", 1f);
    }
	}
	
	IEnumerator waitForAllUnitsDeployed() {
		// Polls every 0.1 s. Once no cards are left, the camera switches to the tutorial battle
		// mode and the watch text is shown.
		while (WinBattleUnits.ActiveInstance.Cards.Count > 0) {
			yield return new WaitForSeconds(0.1f);
		}
		DistanceCamera distCam = Camera.main.GetComponent<DistanceCamera>();
		distCam.SwitchToCamMode(BasesManager.CurrentHomeBase.transform,distCam.ModeTutorialBattle,1,0,false,true);
		showMonkey(false);
		
		gameObject.SetActive(true);
		NextButton.gameObject.SetActive(false);
		Description.setMessage(e_campaign_watchfight);
		ClickMarker.hide();
		show();
	}
	
	#endregion
	
	#region GOHOME
	
	// ******************* finish battle and go home ------------------------------
	
	private void BattleDoneResponseCallback(BaseClientCmd command, UnityEngine.Object parameter) {
		// Deregistered first, so only one battle-end response is handled.
		CommandProcessor.DeregisterCallback(typeof(ClientCmdBattleEndResp), BattleDoneResponseCallback);
		ClientCmdBattleEndResp c = (ClientCmdBattleEndResp)command;
		// On success the marker points at the world button again. Any error code ends the
		// tutorial.
		if (c.ErrorCode == (int)ErrorCode.NoError) {
			clearAllNexts();
			BlockMainMenu = false;
			ClickMarker.setBlocking(true,true);
			ClickMarker.showOnGuiObject(GuiMain.ActiveInstance.mainMenu.ButtonWorld.transform,1);
			ClickPointTrigger.OnClick += StepGohome_a;
			ClickMarker.setBlocking(false,true);
			gameObject.SetActive(false);
		} else {
			clearTutorial();
		}
	}	
	
	private void StepGohome_a() {
		UnityEngine.Debug.LogWarning("####### StepGohome_a");
		clearAllNexts();
		ClickMarker.setBlocking(false,true);
		// The world button is clicked for the player here and again in StepGohome_b.
		GuiMain.ActiveInstance.mainMenu.ButtonWorld.SimulateClick();
        ClickPointTrigger.OnClick += StepGohome_b;
		showMonkey(true);
		show();
		PlayerStats.ActiveInstance.SetInteractionEnabled(false);
		NextButton.gameObject.SetActive(false);
		Description.setMessage(e_campaign_homebutton);		
	}
	
	private void StepGohome_b() {
		UnityEngine.Debug.LogWarning("####### StepGohome_b");
		clearAllNexts();
		ClickMarker.setBlocking(false,true);
		GuiMain.ActiveInstance.mainMenu.ButtonWorld.SimulateClick();
		StepCrystals_a();
		// Saved after the crystal step has started, so a later checkTutorialState that reaches the
		// saved-value branch resumes at StepCrystals_a.
		ValueStore.WriteInt("tutorialState",needs_crystalfusion);
	}
	
	#endregion
	
	#region CRYSTALS

	// ******************* CRYSTALS ---------------------------


	private int needs_crystalfusion = 5,needs_crystalslotting = 6;
	
	/// <summary>
	/// Entry to the crystal phase, either from StepGohome_b or from a saved value of
	/// needs_crystalfusion in checkTutorialState. It reapplies the input locks itself because
	/// either route can lead here.
	/// </summary>
	private void StepCrystals_a() {
		UnityEngine.Debug.LogWarning("####### StepCrystals_a");
		clearAllNexts();
		GuiMain.ActiveInstance.mainMenu.SetInteractionEnabled(false);
		PlayerStats.ActiveInstance.SetInteractionEnabled(false);
		BuildingContext.SetBlocked(true);
		ClickMarker.hide();
		showMonkey(true);
	    NextButton.OnClick += StepCrystals_b;
		NextButton.gameObject.SetActive(true);
		Description.setMessage(f_crystals_a);
		show();
	}
	
	private void StepCrystals_b() {
		UnityEngine.Debug.LogWarning("####### StepCrystals_b");
		clearAllNexts();
		// The icon blocks left over from the campaign steps are released here.
		BaseIcon.BlockInteraction = false;
		PlanetIcon.BlockInteraction = false;
		
		Description.setMessage(f_crystals_b);
		Building building = GameState.Player.FindFirstBuildingOfType(BuildingTypes.CrystalReactor);
		ClickMarker.showOn3dObject(building.View.transform); 
		ClickMarker.setBlocking(false,true);
        ClickPointTrigger.OnClick += StepCrystals_c;
		NextButton.gameObject.SetActive(false);
	}
	
	private void StepCrystals_c() {
		UnityEngine.Debug.LogWarning("####### StepCrystals_c");
		clearAllNexts();
		Building building = GameState.Player.FindFirstBuildingOfType(BuildingTypes.CrystalReactor);
		BuildingContext.SetBlocked(false); // allow my js stuff to open the context
		BuildingContext.create(building,false);
		// As in the build steps, the block is lifted only for this create call.
		BuildingContext.SetBlocked(true);
		ClickMarker.showOnGuiObject(BuildingContext.ActiveInstance.FunctionButton.transform,1);
		ClickMarker.setBlocking(false,true);
		BuildingContext.ActiveInstance.SetInteractionEnabled(false);
		DistanceCamera camControl = Camera.main.GetComponent<DistanceCamera>();
		// The static flag is set before the camera switch that moves the view to the reactor.
		DistanceCamera.forceTransition = true;
		Description.setMessage(f_crystals_c);
		camControl.SwitchToCamMode(building.View.transform,camControl.ModeBase,
		HomeBase.PlayerHomeBase.HomePlanet.OrbitRotation,90f,false,false);

		NextButton.gameObject.SetActive(false);
        ClickPointTrigger.OnClick += StepCrystals_d;
	}

	private void StepCrystals_d() {
		UnityEngine.Debug.LogWarning("####### StepCrystals_d");
		clearAllNexts();
		
		Description.setMessage(f_crystals_d);
		
		BuildingContext.ActiveInstance.SetInteractionEnabled(true);
		BuildingContext.ActiveInstance.FunctionButton.SimulateClick();
		BuildingContext.ActiveInstance.SetInteractionEnabled(false);
		ClickMarker.showOnGuiObject(WinCrystalInventory.ActiveInstance.InventoryScroller.transform,1,4.3f,-1f);
		WinCrystalFusion.ActiveInstance.DisableClose();
		NextButton.gameObject.SetActive(false);
		showMonkey(false);
		
		CarrierSwiper.Oscillate = true;
		CarrierSwiper.basePosition = CarrierSwiper.position = new Vector3(4.3f,-1f,0);
		
		ClickMarker.setBlocking(false,false);

		BuildingContext.ActiveInstance.SetInteractionEnabled(false);
		
		// No event signals a crystal being slotted into the fusion window, so a coroutine polls
		// for it.
		StartCoroutine(waitForCrystalFuseSlotted());
	}
	
	IEnumerator waitForCrystalFuseSlotted() {
		// Polls every 0.1 s until the fuse button itself is marked active. activeSelf ignores the
		// state of its parents.
		while (!WinCrystalFusion.ActiveInstance.FuseButton.gameObject.activeSelf) {
			yield return new WaitForSeconds(0.1f);
		}
		clearAllNexts();

		
		gameObject.SetActive(true);
		NextButton.gameObject.SetActive(false);
		Description.setMessage(f_crystals_e);
		
		ClickMarker.setBlocking(true,true);
		CarrierSwiper.Oscillate = false;
		ClickMarker.showOnGuiObject(WinCrystalFusion.ActiveInstance.FuseButton.transform,1,1.8f,-0.3f);
        ClickPointTrigger.OnClick += StepCrystals_f;		
	}
	
	private void StepCrystals_f() {
		UnityEngine.Debug.LogWarning("####### StepCrystals_f");
		clearAllNexts();
		// Registered before the simulated fuse click, so the handler is in place before the
		// request is sent.
		CommandProcessor.RegisterCallback(typeof(ClientCmdCrystalCombineResp), CombineResponseCallback, this);
		WinCrystalFusion.ActiveInstance.FuseButton.SimulateClick();
		ClickMarker.hide();
	}
	
	private void CombineResponseCallback(BaseClientCmd command, UnityEngine.Object parameter) {
		// Writes needs_crystalslotting so that a later checkTutorialState resumes at the slotting
		// steps.
		ValueStore.WriteInt("tutorialState",needs_crystalslotting);
		CommandProcessor.DeregisterCallback(typeof(ClientCmdCrystalCombineResp), CombineResponseCallback);
		ClickMarker.hide();
		StepCrystals_f2();
	}
	
	private void StepCrystals_f2() {
		if (BuildingContext.ActiveInstance != null) {
			BuildingContext.ActiveInstance.interactionEnabled=true;
		}
		BuildingContext.removeCurrent();
		StepCrystalSlotting_a();				
	}

	
	// ********************************* SLOT A CRYSTAL ----------------------
	
	private void StepCrystalSlotting_a() {
		// Entry to the slotting phase, after fusion or from a saved value of
		// needs_crystalslotting, so it sets up the locks and visibility itself.
		UnityEngine.Debug.LogWarning("####### StepCrystalSlotting_a");
		PlayerStats.ActiveInstance.SetInteractionEnabled(false);
		GuiMain.ActiveInstance.mainMenu.SetInteractionEnabled(false);
		clearAllNexts();
		ClickMarker.hide();
		showMonkey(true);
		BuildingContext.SetBlocked(true);
		show();
		Description.setMessage(g_slotting_a);
		NextButton.OnClick += StepCrystalSlotting_b;
		NextButton.gameObject.SetActive(true);
	}
	
	private void StepCrystalSlotting_b() {
		UnityEngine.Debug.LogWarning("####### StepCrystalSlotting_b");
		clearAllNexts();
		Building building = GameState.Player.FindFirstBuildingOfType(BuildingTypes.MainReactor);
		ClickMarker.showOn3dObject(building.View.transform); 
		ClickMarker.setBlocking(false,true);
        ClickPointTrigger.OnClick += StepCrystalSlotting_c;
		NextButton.gameObject.SetActive(false);
		Description.setMessage(g_slotting_b);
	}
	
	private void StepCrystalSlotting_c() {
		UnityEngine.Debug.LogWarning("####### StepCrystalSlotting_c");
		clearAllNexts();
		Building building = GameState.Player.FindFirstBuildingOfType(BuildingTypes.MainReactor);
		BuildingContext.SetBlocked(false); // allow my js stuff to open the context
		BuildingContext.create(building,false);
		BuildingContext.SetBlocked(true);
		// This time the marker points at the context's CrystalButton, not at FunctionButton.
		ClickMarker.showOnGuiObject(BuildingContext.ActiveInstance.CrystalButton.transform,1);
		ClickMarker.setBlocking(false,true);
		BuildingContext.ActiveInstance.SetInteractionEnabled(false);
        ClickPointTrigger.OnClick += StepCrystalSlotting_d;
		Description.setMessage(g_slotting_c);
	}

	private void StepCrystalSlotting_d() {
		UnityEngine.Debug.LogWarning("####### StepCrystalSlotting_d");
		clearAllNexts();
		
		BuildingContext.ActiveInstance.SetInteractionEnabled(true);
		BuildingContext.ActiveInstance.CrystalButton.SimulateClick();
		BuildingContext.ActiveInstance.SetInteractionEnabled(false);
		ClickMarker.hide();
		showMonkey(false);
		Description.setMessage(g_slotting_d);
		
		// Closing the slotting window triggers the final step. clearAllNexts removes this handler
		// only while a window instance exists.
		WinCrystalSlotting.ActiveInstance.CloseButton.OnClick += StepCrystalSlotting_e;
		
	}
	
	private void StepCrystalSlotting_e() {
		// The saved state is reset as soon as the slotting window is closed, before the final Next
		// press.
		ValueStore.WriteInt("tutorialState",0);
		UnityEngine.Debug.LogWarning("####### StepCrystalSlotting_e");
		clearAllNexts();
		BuildingContext.ActiveInstance.SetInteractionEnabled(true);
		BuildingContext.removeCurrent();	
		
		GuiMain.ActiveInstance.mainMenu.SetInteractionEnabled(false);
		ClickMarker.hide();
		
		NextButton.gameObject.SetActive(true);
	    // The final Next press runs clearTutorial, which ends the tutorial and restores input.
	    NextButton.OnClick += clearTutorial;
		showMonkey(true);
		Description.setMessage(g_slotting_e);
	}
	
	#endregion
	
	
	// *************************************************************************
	
	void clearAllNexts() {
	    // Removes every step handler this class subscribes, each from the control it was added to.
	    // Removing a handler that isn't attached does nothing, so each step can call this first
	    // and be left with only the handler it then adds.
	    NextButton.OnClick -= StepBuild_a;
	    ClickPointTrigger.OnClick -= StepBuild_b;
	    ClickPointTrigger.OnClick -= StepBuild_c;
	    ClickPointTrigger.OnClick -= StepBuild_d;
	    NextButton.OnClick -= StepBuild_e;
	    ClickPointTrigger.OnClick -= StepBuild_f;
	    NextButton.OnClick -= StepBuild_g;
	    ClickPointTrigger.OnClick -= StepBuild_h;
	    NextButton.OnClick -= StepBuildDone;
		NextButton.OnClick -= StepFleet_a;
	    NextButton.OnClick -= StepFleet_b;
	    ClickPointTrigger.OnClick -= StepFleet_c;
	    ClickPointTrigger.OnClick -= StepFleet_d;
	    ClickPointTrigger.OnClick -= StepFleet_e;
	    NextButton.OnClick -= StepFleet_f;
		NextButton.OnClick -= StepCarrier_a;
	    ClickPointTrigger.OnClick -= StepCarrier_b;
	    ClickPointTrigger.OnClick -= StepCarrier_c;
        ClickPointTrigger.OnClick -= StepCampaign_b;
        ClickPointTrigger.OnClick -= StepCampaign_c;
        ClickPointTrigger.OnClick -= StepCampaign_d;
        ClickPointTrigger.OnClick -= StepCampaign_e;
        ClickPointTrigger.OnClick -= StepGohome_a;
        ClickPointTrigger.OnClick -= StepGohome_b;
        ClickPointTrigger.OnClick -= StepCrystals_a;
        NextButton.OnClick -= StepCrystals_b;
        ClickPointTrigger.OnClick -= StepCrystals_c;
        ClickPointTrigger.OnClick -= StepCrystals_d;
        ClickPointTrigger.OnClick -= StepCrystals_f;
        NextButton.OnClick -= StepCrystalSlotting_b;
        ClickPointTrigger.OnClick -= StepCrystalSlotting_c;
        ClickPointTrigger.OnClick -= StepCrystalSlotting_d;
	    NextButton.OnClick -= clearTutorial;
		// The slotting window may not exist, so its close handler is removed only when an instance
		// is present.
		if (WinCrystalSlotting.ActiveInstance != null) {
			WinCrystalSlotting.ActiveInstance.CloseButton.OnClick -= StepCrystalSlotting_e;
		}
	}
	
	private void show() {
		gameObject.SetActive(true);
		// Activates the object and makes sure the graphics are visible. Steps that only hide the
		// object leave the graphics state as it was.
		if (!graphics.activeSelf) {
			graphics.SetActive(true);
		}
	}
	
	
}
