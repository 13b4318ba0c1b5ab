/*
 * Pools impact effects: Create reuses a returned instance or instantiates the prefab, places it at
 * a world position and activates it. Activation runs OnEnable, which schedules ReturnToCache three
 * seconds later to park it under ObjectCache, deactivate it and list it again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BehemothImpact : MonoBehaviour
{

    static List<BehemothImpact> cachedHits = new List<BehemothImpact>();
    /// <summary>
    /// Counts instances ever instantiated, not those waiting in cachedHits.
    /// </summary>
    static int cacheSize = 0;
    public static void Create(Vector3 position)
    {
        BehemothImpact hit = null;
        if (cachedHits.Count > 0)
        {
            hit = cachedHits[0];
            cachedHits.Remove(hit);
        }//if cache is not empty
        // Unity's == also treats a destroyed cached object as null, so it is replaced here.
        if (hit == null)
        {
            hit = (BehemothImpact)UnityEngine.Object.Instantiate(PrefabLibrary.ActiveInstance.BehemothImpact);
            cacheSize += 1;
            Debug.Log("new BehemothImpact created ("+ cacheSize + ")");
        }//if no object is available

        hit.transform.parent = null;
        hit.transform.position = position;
        
        hit.gameObject.SetActive(true);        
    }

    public void OnEnable()
    {
        this.Invoke("ReturnToCache", 3f);
    }

    void ReturnToCache()
    {
        this.gameObject.transform.parent = PrefabLibrary.ActiveInstance.ObjectCache.transform;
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
