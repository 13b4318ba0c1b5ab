/*
 * Pools lens-flare streaks. Create takes or instantiates a flare, gives it a random colour and
 * stretched size, makes its follower track the given object under the GUI world parent and
 * activates it. After one second a coroutine clears the target, parks the flare under ObjectCache
 * and relists it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JJAbramsFlare : MonoBehaviour
{
    public Color[] Colors;
    public tk2dBaseSprite FlareSprite;
    public Follow3dObject follower;
    
    static List<JJAbramsFlare> cachedHits = new List<JJAbramsFlare>();
    static int cacheSize = 0;
    
    public static void Create(GameObject parent)
    {        
        JJAbramsFlare beam = null;
        if (cachedHits.Count > 0)
        {
            beam = cachedHits[0];
            cachedHits.Remove(beam);
        }//if cache is not empty
        if (beam == null)
        {
            beam = (JJAbramsFlare)UnityEngine.Object.Instantiate(PrefabLibrary.ActiveInstance.JJAbramsFlare);
            cacheSize += 1;
        }
        
        // Colors must hold at least one entry, since an empty array makes index 0 fail.
        beam.FlareSprite.color = beam.Colors[UnityEngine.Random.Range(0, beam.Colors.Length)];
        // A width of 10 to 40 against a height of 0.25 to 0.5 makes a long, thin horizontal
        // streak.
        beam.FlareSprite.scale = new Vector3(UnityEngine.Random.Range(10.0f, 40.0f), UnityEngine.Random.Range(0.25f, 0.5f), 1f);
        
        beam.follower.target = parent;
        beam.gameObject.transform.parent = PrefabLibrary.ActiveInstance.ParentGuiWorld;
        beam.gameObject.SetActive(true);

        beam.returnSoon();
    }//create
    
    public void returnSoon()
    {
        this.StartCoroutine(ReturnToCache(1f));
    }
    IEnumerator ReturnToCache(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        follower.target = null;
        this.gameObject.transform.parent = PrefabLibrary.ActiveInstance.ObjectCache;
        this.gameObject.SetActive(false);
        cachedHits.Add(this);
    }
	
	void Awake() 
	{
		
	}//awake
	
	void OnDisable()
	{
		
	}//ondisable
	
}//class
