/*
 * Keeps a static accessor to the latest instance and sizes a sliced vignette sprite to cover the
 * tk2d camera's visible extents. It resizes again whenever the screen's pixel size changes.
 */
using UnityEngine;

public class Vignette : MonoBehaviour
{
	private static Vignette		activeInstance;
	
	public static Vignette ActiveInstance{
		get{
			return activeInstance;
		}
	}
	
	public tk2dSlicedSprite vignette;
	private float vignetteScale=4f;
	
	void Update()
	{
		if(screenSize.x!=Screen.width || screenSize.y!=Screen.height)
		{
			adjustSize();
			Debug.LogWarning("vignette adjustSize");
		}
	}
	
	private Vector2 screenSize=Vector2.one;

	void Awake ()
	{

		vignette.gameObject.SetActive(true);
		// The sprite's x scale is used to convert the extents into unscaled sprite dimensions.
		vignetteScale=vignette.scale.x;
		
		activeInstance	=	this;
		
		adjustSize();

	}
	
	void adjustSize(){

		tk2dCamera cam=tk2dCamera.Instance.GetComponent<tk2dCamera>();

		// Example: extents 10 units wide with scale 4 give 10 * 100.2 / 4 = 250.5.
		float		vigX=(-cam.ScreenExtents.xMin+ cam.ScreenExtents.xMax)*100.2f/vignetteScale;
		float		vigY=(-cam.ScreenExtents.yMin+cam.ScreenExtents.yMax)*100.5f/vignetteScale;

		
		vignette.dimensions=new Vector2(vigX,vigY);
		screenSize.x=Screen.width;
		screenSize.y=Screen.height;
	}
	
	void OnEnable(){

	}
	
	void OnDisable(){

	}
}
