/*
 * Shows the change in a progress bar's fill as a separate difference sprite. It subscribes to the
 * bar's change event while enabled. The first event only initialises: it caches the value, the bar
 * sprites, the difference sprite's size and position, and the fill edge, and hides the overlay.
 * Later changes on a clipped bar place the overlay at the old edge, size it to the change and show
 * it.
 */
using UnityEngine;

[RequireComponent(typeof(tk2dUIProgressBar))]
public class MonkeyGauge : MonoBehaviour
{
	public tk2dSlicedSprite DifferenceSprite;
	
	private tk2dUIProgressBar myProgressbar;
	
	public float ClippedSpriteWidth;
	Vector2 diffDimensions=Vector2.zero;
	
	float currentValue;
	
	tk2dClippedSprite clippedMaster;
	tk2dSlicedSprite slicedMaster;
	
	Vector2 masterVector;
	
	private Vector3 diffPosition;
	
	bool inited;
	
	void Awake ()
	{
		myProgressbar=GetComponent<tk2dUIProgressBar>();
	}
	
	private void OnEnable(){
		myProgressbar.OnProgressChange+=HandleOnProgressChange;
	}
	
	private void OnDisable(){
		myProgressbar.OnProgressChange-=HandleOnProgressChange;
	}
	
	private void Init(){
		currentValue=myProgressbar.Value;
		
		clippedMaster=myProgressbar.clippedSpriteBar;
		slicedMaster=myProgressbar.slicedSpriteBar;
		
		diffDimensions=DifferenceSprite.dimensions;
		diffPosition=DifferenceSprite.transform.localPosition;
		
		
		if(clippedMaster!=null){
			masterVector=clippedMaster.clipTopRight;
		}
		else if(slicedMaster!=null){
			masterVector=slicedMaster.dimensions;
		}
		
		DifferenceSprite.gameObject.SetActive(false); //hide
		
		inited=true;
	}

	private void HandleOnProgressChange()
	{
		// The first event is used for setup and draws nothing.
		if(!inited){
			Init();
			return;
		}
		
		if(currentValue==myProgressbar.Value)	
			return;
		
		
		currentValue=myProgressbar.Value;
		
		DifferenceSprite.gameObject.SetActive(false); //hide
		
		if(clippedMaster!=null){
			
				diffPosition.x= ClippedSpriteWidth * masterVector.x;
				DifferenceSprite.transform.localPosition=diffPosition;
			
				// Example: clip x going from 0.4 to 0.6 with ClippedSpriteWidth 3 gives diff 0.6,
				// width 60, at x 1.2. A falling value gives a negative width.
				float diff= (clippedMaster.clipTopRight.x-masterVector.x)*ClippedSpriteWidth;
				diffDimensions.x=diff*100f;
				DifferenceSprite.dimensions=diffDimensions;
				
				masterVector=clippedMaster.clipTopRight;
				
				DifferenceSprite.gameObject.SetActive(true);
		}
		else if(slicedMaster!=null){

			Debug.LogWarning("BAMM");
		}
		
	}
}
