/*
 * Shows a level-up banner with music, a fanfare and a camera shake. Each time it is enabled it
 * stretches its background stripe to the full camera width. It fades out when clicked or, while a
 * tutorial state is set, after two seconds.
 */
using UnityEngine;
using System;

public class Levelup : MonoBehaviour {
// Bgs
	public tk2dSlicedSprite BgStripe;
	
// Labels
	public tk2dTextMesh levelText;
	public tk2dTextMesh descText;
	
	public tk2dUIItem closer;
	
	
	/// <summary>
	/// Starts as the stripe's authored size; OnEnable only overwrites x, so the height stays as
	/// authored.
	/// </summary>
	Vector2 bgDimensions;

	//-----------------------------------------------------------------------------
	void Awake() {
		descText.text = StringDB.Get(212).ToUpper();
		bgDimensions = BgStripe.dimensions;
	}
	
	//-----------------------------------------------------------------------------
	void OnDisable() {
		closer.OnClick   -= hide;
	}
	
	//---------------------------------------------------------------------------------
	void OnEnable() {
		
		tk2dCamera cam = tk2dCamera.Instance.GetComponent<tk2dCamera>();
		// Takes the visible camera width in world units, multiplies it by 100 and divides it by
		// the stripe's x scale to get sprite dimension units; extents of -5 to 5 with a scale of 2
		// give 500.
		float width = (-cam.ScreenExtents.xMin + cam.ScreenExtents.xMax) * 100 / BgStripe.scale.x;
		bgDimensions.x = width;
		
		Debug.Log("### bgd " + bgDimensions);
		BgStripe.dimensions          = bgDimensions;
		closer.OnClick += hide;
		
	}
	
	//-----------------------------------------------------------------------------
	public void showLevelup(int newLevel) {
		levelText.text = "- " + newLevel + " -";
		gameObject.SetActive(true);
		Soundman.ActiveInstance.DimMusic(0.2f, 6.0f);
		Soundman.ActiveInstance.PlayWinFanfare(true);
		Soundman.ActiveInstance.MonkeyCheer(3.0f);
		CameraShake.ActiveInstance.ShakeBig();
		
		if(Tutorial.TutorialState != 0) {
			// Removes the click handler so that only the timer closes the banner.
			closer.OnClick -= hide;
			Invoke("hide", 2f);
		}
	}
	
	//-----------------------------------------------------------------------------
	void hide() {
		GetComponent<CompoundTk2dFader>().FadeOut();
	}
	
}
