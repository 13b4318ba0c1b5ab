/*
 * A click on the attached tk2d UI item steps the world view back through its history, and
 * setHomeMode swaps which of two icons shows, the world-map one when true.
 */
using UnityEngine;

public class ButtonToStarmap : MonoBehaviour {

    private tk2dUIItem uiItem;

    public GameObject iconBack;
    public GameObject iconWorldmap;

	// Use this for initialization
	void Awake () {
        uiItem = gameObject.GetComponent<tk2dUIItem>();
	}
	

    void goWorld()
    {
        WorldViewManager.ActiveInstance.HistoryBack();
    }

    public void setHomeMode(bool b)
    {
        iconBack.SetActive(!b);
        iconWorldmap.SetActive(b);
    }

    void OnEnable()
    {
        uiItem.OnClick += goWorld;
    }

    void OnDisable()
    {
        uiItem.OnClick -= goWorld;
    }
	
}
