/*
 * Shows a warning panel with text from the string database, stretching its background stripe to
 * the camera's screen width on each enable; the show call activates it, then plays a cheer and a
 * big camera shake.
 */
using UnityEngine;

public class LogoutWarning : MonoBehaviour {

// Bgs
	public tk2dSlicedSprite BgStripe;
	
// Labels
	public tk2dTextMesh descText;
	
	public tk2dUIItem closer;
	
	
	Vector2 bgDimensions;

	//-----------------------------------------------------------------------------
	void Awake() {
		descText.text = StringDB.Get(216);
		// Cached so the authored height is kept; only x is overwritten later.
		bgDimensions = BgStripe.dimensions;
	}
	
	//---------------------------------------------------------------------------------
	void OnEnable() {
		
		tk2dCamera cam = tk2dCamera.Instance.GetComponent<tk2dCamera>();
		// Example: extents -4 to 4 with x scale 2 gives (4 + 4) * 100 / 2 = 400.
		float width = (-cam.ScreenExtents.xMin + cam.ScreenExtents.xMax) * 100 / BgStripe.scale.x;
		bgDimensions.x = width;
		
		BgStripe.dimensions = bgDimensions;
		closer.OnClick += hide;
		
	}

	//-----------------------------------------------------------------------------
	void OnDisable() {
		// Pairs with the subscription in OnEnable so repeated activations never stack handlers.
		closer.OnClick -= hide;
	}

	//-----------------------------------------------------------------------------
	public void showLogoutWarning() {
		gameObject.SetActive(true);
		Soundman.ActiveInstance.MonkeyCheer(3.0f);
		CameraShake.ActiveInstance.ShakeBig();
	}
	//-----------------------------------------------------------------------------
	void hide() {
		
	}
	
}
