/*
 * Animates a collected reward flying from the mouse pointer to its counter in the GUI, then pools
 * the object for reuse. getFromCache hands out a drop; SetupCrystal or Setup shows the matching
 * graphic, places it under ParentGuiTopLeft and starts a HOTween move; Update pulses the scale
 * meanwhile, and cashin pools the drop when the tween completes.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class LootDrop : MonoBehaviour
{

	public GameObject Banana;
	public GameObject Iron;
	public GameObject Oxygen;
	
	public tk2dSprite[] crystalSprites;
	
	public float minCrystalScale=0.4f;
	public float maxCrystalScale=0.9f;
	public float levelScaleCap=10f;

	private float startTime;
	private float dropDuration=0.3f;
	private Vector3 dropScaleVector=Vector3.one;
	
	private LootDrop drop;
	
	private static List<LootDrop> cachedLoots=new List<LootDrop>();
	
	void OnDestroy(){
		cachedLoots.Clear();
	}
	
	/// <summary>
	/// Takes the first pooled drop, or clones this object when the pool is empty; SetupCrystal or
	/// Setup must then run to reactivate it.
	/// </summary>
	public LootDrop getFromCache(){
		if(cachedLoots.Count>0){
			LootDrop tmp=cachedLoots[0];
			cachedLoots.Remove(tmp);
			return tmp;
		}
		else{
			return (LootDrop)Instantiate(this);
		}
	}
	
	public void returnToCache(){
		gameObject.SetActive(false);
		cachedLoots.Add(this);
	}

	

	public void SetupCrystal(LootDrop drop, Crystal crystal){

		reset();
		
		this.drop=drop;
		
		// Color value n selects crystalSprites[n - 1], so the array order must follow the color
		// values starting at 1.
		int spriteId=(int)crystal.Template.Color-1;
		
		crystalSprites[spriteId].gameObject.SetActive(true);
		
		// Scale grows linearly with level: with the defaults, level 5 gives 0.4 + 0.5 * 0.5 =
		// 0.65, and level 20 gives 1.4, which is clamped to 0.9 below.
		float diam=minCrystalScale+(maxCrystalScale-minCrystalScale)*(crystal.Template.Level/levelScaleCap);
		diam=Mathf.Min(maxCrystalScale,diam);

		crystalSprites[spriteId].scale=new Vector3(diam,diam,diam);
		
		Vector3 mouse=tk2dCamera.Instance.GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition);
		
		// Moves the start point by up to one unit either way on x and y, so crystals dropped
		// together start at different points.
		mouse.x+=UnityEngine.Random.Range(0f,2f)-1f;
		mouse.y+=UnityEngine.Random.Range(0f,2f)-1f;
		
		mouse.z=0;
		
		// Subtracts the anchor's local position, so the point is expressed relative to
		// ParentGuiTopLeft once the drop is parented to it.
		mouse.x-=PrefabLibrary.ActiveInstance.ParentGuiTopLeft.localPosition.x;
		mouse.y-=PrefabLibrary.ActiveInstance.ParentGuiTopLeft.localPosition.y;
			
		drop.gameObject.transform.parent=PrefabLibrary.ActiveInstance.ParentGuiTopLeft;
		
		drop.gameObject.transform.localPosition=mouse;
		drop.gameObject.SetActive(true);
		
		Vector3 dest=PlayerStats.ActiveInstance.LootTargetCrystals.localPosition;
		
		
		startTime=Time.time;
		
		drop.transform.localScale=Vector3.one;
		
		// Each crystal gets a random flight time between 0.25 and 1 second.
		drop.dropDuration=UnityEngine.Random.Range(0.25f,1f);
		
		HOTween.To(drop.transform,drop.dropDuration,
				           new TweenParms().Prop("localPosition",dest)
				           	.Ease(EaseType.EaseInOutCubic)
				           	.OnComplete(new TweenDelegate.TweenCallback(cashin))
				           );
	}
	
	void reset(){
		foreach(tk2dSprite spt in crystalSprites){
			spt.gameObject.SetActive(false);
		}
		
		Banana.SetActive(false);
		Iron.SetActive(false);
		Oxygen.SetActive(false);
		
		
	}
	
	public void Setup(LootDrop drop, int currencyType, int amount, int chunks){
		
		reset();
		
		this.drop=drop;
		drop.dropDuration=0.25f;
		
		Banana.SetActive(currencyType==(int)Currencies.Banana);
		Iron.SetActive(currencyType==(int)Currencies.Iron);
		Oxygen.SetActive(currencyType==(int)Currencies.Oxygen);
		
		Vector3 mouse=tk2dCamera.Instance.GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition);
		
		mouse.z=0;
		
		mouse.x-=PrefabLibrary.ActiveInstance.ParentGuiTopLeft.localPosition.x;
		mouse.y-=PrefabLibrary.ActiveInstance.ParentGuiTopLeft.localPosition.y;
		
		drop.gameObject.transform.parent=PrefabLibrary.ActiveInstance.ParentGuiTopLeft;
		
		drop.gameObject.transform.localPosition=mouse;
		drop.gameObject.SetActive(true);
		
		// The target stays at the parent's origin if currencyType matches none of the three
		// currencies.
		Vector3 dest=Vector3.zero;
		
		if(currencyType==(int)Currencies.Banana){
			dest=PlayerStats.ActiveInstance.LootTargetBanana.localPosition;
		}
		
		if(currencyType==(int)Currencies.Iron){
			dest=PlayerStats.ActiveInstance.LootTargetIron.localPosition;
		}
		
		if(currencyType==(int)Currencies.Oxygen){
			dest=PlayerStats.ActiveInstance.LootTargetOxygen.localPosition;
		}
		
		
		
		startTime=Time.time;
		drop.transform.localScale=Vector3.one;
		
		HOTween.To(drop.transform,dropDuration,
				           new TweenParms().Prop("localPosition",dest)
				           	.Ease(EaseType.EaseInOutCubic)
				           	.OnComplete(new TweenDelegate.TweenCallback(cashin))
				           );
		
	}
	
	void Update(){
		float t=0;

		// Scale is 1 + sin(elapsed / duration * pi) / 3: 1 at launch, about 1.33 halfway, and back
		// to 1 on arrival.
		t+=1+Mathf.Sin((Time.time-startTime)/dropDuration*Mathf.PI)/3.0f;
		
		dropScaleVector.x=dropScaleVector.y=dropScaleVector.z=t;
		drop.transform.localScale=dropScaleVector;

	
	}


	void OnEnable(){

	}
	
	/// <summary>
	/// HOTween calls this when the move finishes; it hides the drop and puts it back in the pool.
	/// </summary>
	public void cashin(){
		drop.returnToCache();
	}

}
