/*
 * Shows the crystal slots of either a unit or a building. SetupUnit or SetupBuilding sets the
 * title, rebuilds the stat display and fills the three-slot triplet. It also shows the buff object
 * for each colour whose template effect is not None. The close button's handler is attached in
 * OnEnable and detached in OnDisable, and what it closes depends on IsUnitWindow.
 */
using UnityEngine;
using Holoville.HOTween;

public class WinCrystalSlotting : MonoBehaviour
{
	
	public LevelAndNameCombo tabText;
	public tk2dTextMesh subtitleText;
	
	public Transform statComboPosition;
	
	public CrystalSlotCard draggedCrystal;
	
	public tk2dUIItem CloseButton;
	public tk2dSprite CBackIcon;
	public tk2dSprite CCloseIcon;
	
	public GameObject redBuff;
	public GameObject greenBuff;
	public GameObject blueBuff;
	
	public MultiPropertyIcon redBuffIcon;
	public MultiPropertyIcon greenBuffIcon;
	public MultiPropertyIcon blueBuffIcon;
	
	private static WinCrystalSlotting activeInstance;
	/// <summary>
	/// Assigned in Awake, so it refers to the most recently created window.
	/// </summary>
	public static WinCrystalSlotting ActiveInstance { get { return activeInstance; } }
	
	public CrystalSlotTriplet SlotTriplet;
	
	private Vector3 TweenStartPos;
	private Vector3 TweenEndPos;
	
	private Building building;
	private Unit unit;
	
	private StatCombo statCombo;
	
	void Awake()
	{
		subtitleText.text = StringDB.Get(142);
		activeInstance = this;
		
		TweenEndPos = gameObject.transform.localPosition;
		TweenStartPos = new Vector3(TweenEndPos.x, TweenEndPos.y-5, TweenEndPos.z);	
	}
	
	public void show()
	{
		gameObject.SetActive(true);
		
		gameObject.transform.localPosition = TweenStartPos;
		HOTween.To(gameObject.transform, 0.25f, new TweenParms().Prop("localPosition", TweenEndPos));
	}
	
	public void hide()
	{
		gameObject.SetActive(false);
	}
	
	
	private bool isUnitWindow;
	
	/// <summary>
	/// Setting this also swaps the header icon: the back icon for a unit window, the close icon for
	/// a building window.
	/// </summary>
	public bool IsUnitWindow
	{
		get
		{
			return isUnitWindow;
		}
		set
		{
			isUnitWindow = value;
			CBackIcon.gameObject.SetActive(value);
			CCloseIcon.gameObject.SetActive(!value);
		}
	}
	
	public void SetupUnit(Unit unit)
	{
		IsUnitWindow = true;
		
		this.unit = unit;
		
		// Only one of unit and building is kept, so updateSlots passes the other as null.
		building = null;
		
		transform.parent = PrefabLibrary.ActiveInstance.ParentGuiBottomRight;
		transform.localPosition = Vector3.zero;
		
		tabText.Setup(unit.Template.Level, unit.Template.Name);
		
		// The window is reused across setups, so the previous stat display has to go before a new
		// one is made.
		if (statCombo != null)
		{
			// hide & destroy the old combo
			statCombo.gameObject.SetActive(false);
			GameObject.Destroy(statCombo.gameObject);
		}
		
		
		// creaete the new combo
		statCombo = StatCombo.create(statComboPosition, null, this.unit, 2);
		
		updateSlots();
		
		UpdateCrystalStats();
		
		// A colour's buff object is shown only when the template has an effect for it, but its
		// icon is set up either way.
		redBuff.SetActive(unit.Template.CrystalModRed.Effect != CrystalEffect.None);
		greenBuff.SetActive(unit.Template.CrystalModGreen.Effect != CrystalEffect.None);
		blueBuff.SetActive(unit.Template.CrystalModBlue.Effect != CrystalEffect.None);
		
		redBuffIcon.setUp(unit.Template.CrystalModRed.GetEffectAsProperty());
		greenBuffIcon.setUp(unit.Template.CrystalModGreen.GetEffectAsProperty());
		blueBuffIcon.setUp(unit.Template.CrystalModBlue.GetEffectAsProperty());
	}
	
	public void SetupBuilding(Building building)
	{
		IsUnitWindow = false;
		
		unit = null;
		
		this.building = building;
		
		transform.parent = PrefabLibrary.ActiveInstance.ParentGuiBottomRight;
		transform.localPosition = Vector3.zero;
		
		tabText.Setup(building.Template.Level, building.Template.Name);
		
		if (statCombo != null)
		{
			// hide & destroy the old combo
			statCombo.gameObject.SetActive(false);
			GameObject.Destroy(statCombo.gameObject);
		}
		
		
		// creaete the new combo
		statCombo = StatCombo.create(statComboPosition, this.building, unit, 2);
		
		updateSlots();
		
		UpdateCrystalStats();
		
		redBuff.SetActive(building.Template.CrystalModRed.Effect != CrystalEffect.None);
		greenBuff.SetActive(building.Template.CrystalModGreen.Effect != CrystalEffect.None);
		blueBuff.SetActive(building.Template.CrystalModBlue.Effect != CrystalEffect.None);
		
		Properties r = building.Template.CrystalModRed.GetEffectAsProperty();
		Properties g = building.Template.CrystalModGreen.GetEffectAsProperty();
		Properties b = building.Template.CrystalModBlue.GetEffectAsProperty();
		
		// check if the building is a hacktower
		if (building.Template.TypeID == BuildingTypes.HackingTower) {
			// Hacking towers show TimeHack in place of Damage for any colour; other properties and
			// building types are unchanged.
			if (r == Properties.Damage) r = Properties.TimeHack;
			if (g == Properties.Damage) g = Properties.TimeHack;
			if (b == Properties.Damage) b = Properties.TimeHack;
		}
		
		redBuffIcon.setUp(r);
		greenBuffIcon.setUp(g);
		blueBuffIcon.setUp(b);
	}
	
	public void updateSlots()
	{
		SlotTriplet.Setup(building, unit);
	}
	
	public void UpdateCrystalStats()
	{
		// Needs statCombo, which exists only after SetupUnit or SetupBuilding has run.
		statCombo.UpdateCrystalBuffs();
	}
	
	// remove destructor
	public void remove()
	{
		destroy();
	}
	
	public void destroy()
	{
		// Deactivating first runs OnDisable, which unhooks the close button, before the deferred
		// Destroy.
		this.gameObject.SetActive(false);
		Destroy(this.gameObject);
	}
	
	public static WinCrystalSlotting create()
	{
		Debug.Log("NEW WinCrystalSlotting created!");
		WinCrystalSlotting win = (WinCrystalSlotting)Instantiate(PrefabLibrary.ActiveInstance.WinCrystalSlotting);
		return win;
	}
	
	private void onCloseButtonClicked()
    {
    	// A unit window hides only itself and lets the hangar close its subwindows. A building
    	// window hides the inventory window, whose hide also hides this one, and collapses the
    	// building title bar.
    	if (IsUnitWindow)
    	{
    		hide();
    		WinHangar.ActiveInstance.closeAllSubwindows();
    	}
    	else
    	{
    		WinCrystalInventory.ActiveInstance.hide();
    		BuildingContext.ActiveInstance.collapseTitlebar();
    	}
    }
    
    private void OnEnable()
    {
    	// Subscribing here and unsubscribing in OnDisable keeps one handler attached across show
    	// and hide cycles.
    	CloseButton.OnClick += onCloseButtonClicked;
    }
    
    private void OnDisable()
    {
        CloseButton.OnClick -= onCloseButtonClicked;
   	}
}
