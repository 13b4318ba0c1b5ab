/*
 * Drives the main menu. Its buttons switch to the world view, toggle the base layout (build) mode,
 * and toggle the tasks window or the battle list. Each button closes the other window or leaves
 * build mode first. setBuildmode is the one place that switches the camera, construction, grid,
 * building markers and range markers together, and buildmodeOn mirrors its last value. OnEnable
 * attaches the button handlers and OnDisable removes them; SetInteractionEnabled reuses both to
 * turn input off and on.
 */
using UnityEngine;

public class MainMenu : MonoBehaviour {

	public GameObject iconBack;
	public GameObject iconWorldmap;
	
	public GameObject homeMenu;
	
	public GameObject LayoutGrid;
	
	public GameObject AvailableDailies;	// markers
	public GameObject ClaimableAchievements;
	
	public tk2dTextMesh DailiesLeftText;
	public tk2dTextMesh LayoutLabel;
	
	public GameObject NewBattlesMarker;
	public tk2dTextMesh NewBattlesText;
	
	public tk2dTextMesh AchievementsClaimableText;
	
	public tk2dUIItem ButtonWorld;
	public tk2dUIItem ButtonTasks;
	public tk2dUIItem ButtonLayout;
	public tk2dUIItem ButtonBattle;
	public tk2dUIItem LayoutCloser;
	
	/// <summary>
	/// Mirrors the last value passed to setBuildmode; toggleBuildMode flips it.
	/// </summary>
	bool buildmodeOn;
	
	int numNewBattles;
	
	/// <summary>
	/// Setting the count also shows or hides the marker; at zero the text is left as it was because
	/// the marker is hidden.
	/// </summary>
	public int NumNewBattles {
		get {
			return numNewBattles;
		}
		set {
			numNewBattles = value;
			NewBattlesMarker.SetActive(numNewBattles > 0);
			if(numNewBattles > 0) {
				NewBattlesText.text = numNewBattles.ToString();
			}
		}
	}

	
	
	WinAchievements achievementWin;
	WinBattleList battleListWin;
	
	
	void Awake() {
		NewBattlesMarker.SetActive(false);
		LayoutLabel.text = StringDB.Get(354);
	}
	
	//---------------------------------------------------------------------------------
	void goWorld() {
		closeAllWindows();
		DistanceCamera.forceTransition = true;
		WorldViewManager.ActiveInstance.HistoryBack();
		ColorButton.setAllInactive();
		setBuildmode(false);
	}
	
	//---------------------------------------------------------------------------------
	public void show(bool value) {
		// While the tutorial blocks the menu, calls to show or hide it are ignored.
		if(!Tutorial.BlockMainMenu) {
		this.gameObject.SetActive(value);
		}
	}
	
	//---------------------------------------------------------------------------------
	public void setHomeMode(bool b) {
		// In home mode the world map icon and home menu show and the back icon hides; otherwise it
		// is the reverse.
		iconBack.SetActive(!b);
		iconWorldmap.SetActive(b);
		homeMenu.SetActive(b);
	}
	
	//---------------------------------------------------------------------------------
	public void UpdateTaskmarkers(int dailiesToDo, int achievementsClaimable) {
		DailiesLeftText.text = dailiesToDo.ToString();
		
		AchievementsClaimableText.text = achievementsClaimable.ToString();
		// The dailies counter is always written, but only the achievements marker is hidden when
		// its count is zero.
		ClaimableAchievements.SetActive( (achievementsClaimable>0) );
	}
	
	//---------------------------------------------------------------------------------
	void OnEnable() {
		
		ButtonWorld.OnClick  += goWorld;	
		ButtonLayout.OnClick += toggleBuildMode;
		ButtonTasks.OnClick  += showTasks;
		ButtonBattle.OnClick += showBattle;
		LayoutCloser.OnClick += closeBuildMode;
		
		// The layout closer appears only when setBuildmode switches build mode on.
		LayoutCloser.gameObject.SetActive(false);
	}
	
	//---------------------------------------------------------------------------------
	void OnDisable() {
		
		ButtonWorld.OnClick  -= goWorld;
		ButtonLayout.OnClick -= toggleBuildMode;
		ButtonTasks.OnClick  -= showTasks;
		ButtonBattle.OnClick -= showBattle;
		LayoutCloser.OnClick -= closeBuildMode;
	}
	
	//---------------------------------------------------------------------------------
	public void SetInteractionEnabled(bool b) {
		// Always detaches first, so enabling again never attaches a handler twice.
		OnDisable();
		if(b) {
			OnEnable();
		}
	}
	
	//---------------------------------------------------------------------------------
	void showTasks() {
		setBuildmode(false);
		if(battleListWin != null && battleListWin.isOnScreen) {
		battleListWin.hide();
		}
		WinAchievements.ActiveInstance.Toggle();
		// The window is remembered only after its first toggle; until then closeAllWindows and
		// showBattle have nothing to hide.
		achievementWin = WinAchievements.ActiveInstance;
	}
	
	//---------------------------------------------------------------------------------
	void showOptions() {
		setBuildmode(false);
		Vignette.ActiveInstance.gameObject.SetActive(!Vignette.ActiveInstance.gameObject.activeSelf);
	}
	
	//---------------------------------------------------------------------------------
	void showBattle() {
		setBuildmode(false);
		if(achievementWin != null) {
			achievementWin.hide();
		}
		WinBattleList.ActiveInstance.Toggle();
		battleListWin = WinBattleList.ActiveInstance;
	}
	
	
	void setBuildmode(bool value) {
		buildmodeOn = value;
		Camera.main.GetComponent<DistanceCamera>().SetBuildMode(value);
		BaseConstruction.ActiveInstance.enabled = value;
		LayoutGrid.SetActive(value);
		LayoutCloser.gameObject.SetActive(value);
		// Building markers are hidden in build mode and shown otherwise, while range markers
		// follow the opposite rule. Buildings without a view are skipped.
		BuildingMarker.ShowAll(!value);
		foreach(Building b in GameState.Player.Buildings) {
			if(b.View != null) {
					b.View.GetComponent<BuildingView>().ShowRangeMarker(value);
			}
		}
		
	}
	
	//---------------------------------------------------------------------------
	void closeBuildMode() {
		buildmodeOn = false;
		setBuildmode(false);
		ColorButton.setAllInactive();
	}
	
	
	//---------------------------------------------------------------------------
	void toggleBuildMode() {
		// Closing the windows first keeps the tasks and battle windows off the layout view.
		closeAllWindows();
		
		buildmodeOn = !buildmodeOn;
		setBuildmode(buildmodeOn);
		
		// When build mode is left, path points are recomputed from the player's current buildings.
		if(!buildmodeOn) {
			MonkeyNauts.ActiveInstance.updatePathpoints(GameState.Player.Buildings);
		}
	}
	
	//---------------------------------------------------------------------------------
	private void closeAllWindows() {
		if(achievementWin != null) {
			achievementWin.hide();
		}
		if(battleListWin != null && battleListWin.isOnScreen) {
			battleListWin.hide();
		}
	}
}
