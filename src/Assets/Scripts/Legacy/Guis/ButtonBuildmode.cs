/*
 * Each click on the attached tk2d UI item flips a build-mode flag and pushes it to the main
 * camera's DistanceCamera and to the active BaseConstruction's enabled state.
 */
using UnityEngine;

public class ButtonBuildmode: MonoBehaviour
{
    private tk2dUIItem uiItem;
    private bool buildmodeOn;
    

    void Awake ()
    {
        uiItem = gameObject.GetComponent<tk2dUIItem>();
    }


    public void setBuildmode(bool value)
    {
        buildmodeOn = value;
    
        Camera.main.GetComponent<DistanceCamera>().SetBuildMode(value);
        BaseConstruction.ActiveInstance.enabled = value;
                
    }

	private void toggleBuildMode ()
	{
        buildmodeOn = !buildmodeOn;
        setBuildmode(buildmodeOn);
	}

    void OnEnable ()
    {
        // Resets only the flag, not the camera or construction, so the first click after
        // re-enabling always requests build mode on.
        buildmodeOn = false;
        if (uiItem != null)
        {
            uiItem.OnClick += toggleBuildMode;
        }
    }

    void OnDisable()
    {
        if (uiItem != null)
        {
            uiItem.OnClick -= toggleBuildMode;
        }
    }
}
