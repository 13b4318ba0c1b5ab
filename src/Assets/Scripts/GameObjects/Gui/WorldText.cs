/*
 * Floating damage text kept in a static pool. create and createNonfollow reuse a pooled instance
 * or instantiate the prefab, then parent it and call SetUp, which sets the colour, random rise and
 * drift speeds, the start position and killTime. Update raises and drifts the text and fades it
 * out after killTime; when nearly invisible it deactivates and returns to the pool under
 * ObjectCache.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Follow3dObject))]
public class WorldText : MonoBehaviour
{
	public tk2dTextMesh	texMesh;

	private Color		tweenCol;
	private Vector3		textPos;

	public		float	floatTime		=	2;
	public		float	floatBaseSpeed	=	0.5f;
	public		float	fadeSpeed		=	1.0f;

	private		float	floatSpeed		=	1.0f;
	public		float	textYoffset		=	1;
	public		Color	colorDamageShield;
	public		Color	colorDamageHealth;

	private float rotateSpeed;

	private float killTime;
	private float gravity;
	
	private static List<WorldText> cachedHits=new List<WorldText>();
	private static int cacheSize=0;
	
	private float fadeStartTime;
	
	private bool floating;
	

	/// <summary>
	/// damageType 0 gives the shield colour; any other value gives the health colour.
	/// </summary>
	void SetUp(GameObject parentObj, string text, int damageType = 0) {
		switch(damageType)
		{
		case 0:
			tweenCol	=	colorDamageShield;
			break;
		case 1:
			tweenCol	=	colorDamageHealth;
			break;
		default:
			tweenCol	=	colorDamageHealth;
			break;
		}

		// With base 0.5, the rise speed is 0.5 to 1. Gravity is 2.5% of it, taken off once per
		// frame rather than per second.
		floatSpeed	=	floatBaseSpeed * UnityEngine.Random.Range(1f, 2f);
		// The int overload returns -20 to 19; zero gives no sideways drift and no slowing.
		rotateSpeed	=	UnityEngine.Random.Range(-20, 20);
		gravity		=	floatSpeed * 0.025f;
		
		GetComponent<Follow3dObject>().Target=parentObj;
		texMesh.text=text;
	
				
		textPos=texMesh.transform.localPosition;
		textPos.y=textYoffset;
		textPos.x=0;
		texMesh.transform.localPosition=textPos;
		texMesh.transform.localEulerAngles=Vector3.zero;
		
		killTime=Time.time+floatTime;
		
		texMesh.color=tweenCol;
		
		floating=true;
		
		gameObject.SetActive(true);
	}
	
	void Update(){
		
		if(!floating)
			return;

		textPos.y+=floatSpeed*Time.deltaTime;

		if(rotateSpeed!=0){
			textPos.x+=rotateSpeed*Time.deltaTime*0.01f;
			floatSpeed-=gravity;
		}

		if (Time.time > fadeStartTime)
		{
			// Lerp clamps t, so alpha stays 1 until killTime and reaches 0.05 after 0.95 /
			// fadeSpeed seconds.
			tweenCol.a=Mathf.Lerp(1, 0, (Time.time-killTime)*fadeSpeed);
			if(tweenCol.a<0.05){
				returnToCache();
				floating=false;
				return;
			}
			
			texMesh.color=tweenCol;
		}

		texMesh.transform.localPosition=textPos;

	}
	
	public static void create(GameObject parentObj, string text, int colorType){
		WorldText tmp=null;
		// Reuses the oldest pooled entry before making a new one.
		if(cachedHits.Count>0){
			tmp=cachedHits[0];
			cachedHits.Remove(tmp);
		}
		
		if(tmp==null){
			tmp=(WorldText)GameObject.Instantiate(PrefabLibrary.ActiveInstance.WorldText);
			cacheSize++;
		}
		
		tmp.transform.parent=PrefabLibrary.ActiveInstance.ParentGuiWorld;
		tmp.SetUp(parentObj,text,colorType);
	}
	
	public static void createNonfollow(Transform parentTrans,string text, int colorType)
	{
		
		WorldText tmp;
		if(cachedHits.Count>0){
			tmp=cachedHits[0];
			cachedHits.Remove(tmp);
		}
		else{
			tmp=(WorldText)GameObject.Instantiate(PrefabLibrary.ActiveInstance.WorldText);
			cacheSize++;
		}
		
		
		
		tmp.transform.parent=parentTrans;
		// No follow target is given, so the text stays at the parent's origin, set just below.
		tmp.SetUp(null,text,colorType);
		tmp.transform.localPosition=Vector3.zero;
	}
	
	private void returnToCache(){
		gameObject.SetActive(false);
		gameObject.transform.parent=PrefabLibrary.ActiveInstance.ObjectCache;
		cachedHits.Add(this);
	}
}
