/*
 * Connects a tk2d UI item to the shared ClickHighlight: with NotOnDrag set, a completed click
 * flashes the marker for 0.1 s, otherwise the marker shows on press and fades on release, and each
 * show also plays a GUI sound.
 */
using UnityEngine;

[RequireComponent (typeof(tk2dUIItem))]
public class ClickHighlighter : MonoBehaviour {

    private tk2dUIItem uiItem;
    public float DragThreshold = 10f;

    public bool NotOnDrag = false;
    
   
	void Awake () {
        uiItem = gameObject.GetComponent<tk2dUIItem>();
	}
	
    void OnEnable () {

        if (NotOnDrag)
        {
            uiItem.OnClick += flashHighlight;
        }
        else
        {
            uiItem.OnDown += showHighlight;
            uiItem.OnUp += hideHighlight;
        }
    }

    void OnDisable()
    {
        if (NotOnDrag)
        {
            uiItem.OnClick -= flashHighlight;
        }
        else
        {
            uiItem.OnDown -= showHighlight;
            uiItem.OnUp -= hideHighlight;
        }
    }
    
    public void showHighlight()
    {
        ClickHighlight.ActiveInstance.showHighlight(Input.mousePosition);
        Soundman.PlayGuiBloop();
    }

    public void flashHighlight() 
    {
        ClickHighlight.ActiveInstance.showHighlight(Input.mousePosition);
        Soundman.PlayGuiBloop();
        // Invoke looks the method up by name, so renaming hideHighlight would silently stop the
        // flash from ending.
        Invoke("hideHighlight", 0.1f);
    }

    public void hideHighlight ()
    {
        ClickHighlight.ActiveInstance.hideHighlight();
    }
}
