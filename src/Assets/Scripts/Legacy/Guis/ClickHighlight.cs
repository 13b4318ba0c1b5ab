/*
 * Shows a marker that grows at a screen position and fades out on request; ActiveInstance is
 * whichever instance woke last.
 */
using UnityEngine;

public class ClickHighlight : MonoBehaviour {

    static ClickHighlight activeInstance;

    public static ClickHighlight ActiveInstance
    {
        get { return activeInstance; }
    }


    public GameObject visuals;

    private Camera camera2d;
    private Vector3 endScale = new Vector3(2f, 2f, 2f);

    void Awake()
    {
        activeInstance=this;
        camera2d = tk2dCamera.Instance.GetComponent<Camera>();
    }

	void OnEnable ()
    {
	
	}

    public void showHighlight(Vector2 screenPosition)
    {
        // Converts through the tk2d camera and keeps this object's own depth, so only x and y
        // follow the pointer; the visuals then grow from zero to double size over half a second.
        Vector3 wPos = camera2d.ScreenToWorldPoint(screenPosition);
        wPos.z = transform.localPosition.z;
        transform.localPosition = wPos;
        visuals.transform.localScale = Vector3.zero;

        Holoville.HOTween.HOTween.To(visuals.transform, 0.5f, new Holoville.HOTween.TweenParms().Prop("localScale", endScale, false));
        visuals.SetActive(true);
    
    }



	public void hideHighlight ()
	{
        visuals.GetComponent<CompoundTk2dFader>().FadeOut();
    }
}
