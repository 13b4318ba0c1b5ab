/*
 * Shows a read-only info window for one building: its level and name, description, a localized
 * subtitle and a stat panel. create instantiates and fills it, and the close button hides it and
 * collapses the building context title bar.
 */
using UnityEngine;
using Holoville.HOTween;

public class WinInfoBuilding : MonoBehaviour {

	public LevelAndNameCombo LNC;

	public tk2dTextMesh Description;
	public tk2dTextMesh Subtitle;
	
	public Transform StatComboPosition;
	
	public tk2dUIItem CloseButton;

	StatCombo statCombo;

    Building building;

	void Awake () {
	}
	
	public void show(){
		gameObject.SetActive(true);
		BuildingMarker.ShowAll(false);
	}


	public void hide(){
		gameObject.SetActive(false);
        BuildingMarker.ShowAll(true);

	}
	
	public void Setup(Building selection){
        building = selection;
        
		transform.parent = PrefabLibrary.ActiveInstance.ParentGuiBottomRight;
		transform.localPosition = Vector3.zero;
		
		// Setup may run again on the same window, so any earlier stat panel is destroyed before a
		// new one is built for this building.
		if(statCombo != null){
			Destroy(statCombo.gameObject);
		}
		
		statCombo = StatCombo.create(StatComboPosition, building, null, 2);

        LNC.Setup(building.Template.Level, selection.Template.Name);
        Description.text = selection.Template.Description;
        Subtitle.text = StringDB.Get(239);

	}

    public void remove() { destroy(); }
    public void destroy()
    {
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    public static WinInfoBuilding create(Building selection)
    {
        WinInfoBuilding win = Instantiate(PrefabLibrary.ActiveInstance.WinInfoBuilding) as WinInfoBuilding;
        win.Setup(selection);
        return win;
    }

	private void onCloseButtonClicked(){
		hide();
		BuildingContext.ActiveInstance.collapseTitlebar();
	}

    void OnEnable()
    {
        CloseButton.OnClick += onCloseButtonClicked;
    }

    void OnDisable()
    {
        CloseButton.OnClick -= onCloseButtonClicked;
    }
}
