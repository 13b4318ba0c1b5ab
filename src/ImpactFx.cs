/*
 * Pools short hit effects: Create reuses or instantiates one, places it relative to a parent,
 * activates it and fires one explosion particle and a burst of sparks. After one second a
 * coroutine parks it, deactivated, under ObjectCache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ImpactFx : MonoBehaviour
{

    public ParticleSystem Sparks;
    public ParticleSystem explosion;

    public Color DefaultColor = Color.white;
    public Color ShieldColor = Color.cyan;

    static List<ImpactFx> cachedHits = new List<ImpactFx>();
    static int cacheSize = 0;

    public static void Create(Transform parent,  Vector3 position, bool isShield, int damageAmount = 0)
    {
        ImpactFx hit = null;
        if (cachedHits.Count > 0)
        {
            hit = cachedHits[0];
            cachedHits.Remove(hit);
        }//if cache is not empty
        if (hit == null)
        {
            hit = (ImpactFx)UnityEngine.Object.Instantiate(PrefabLibrary.ActiveInstance.ImpactFx);
            cacheSize += 1;
        }
        hit.transform.parent = parent;
        // The position is local, so callers pass coordinates in the parent's space.
        hit.transform.localPosition = position;
		
        hit.gameObject.SetActive(true);
		hit.explosion.Emit(1);
        hit.createSparks();

        hit.returnSoon();
    }//Create

    public void createSparks()
    {
        // The integer Range excludes its maximum, so 30 to 59 sparks.
        Sparks.Emit(UnityEngine.Random.Range(30, 60));
    }//createSparks

    public void returnSoon()
    {
        this.StartCoroutine(ReturnToCache(1f));
    }
    IEnumerator ReturnToCache(float waitTime)
    {
        // Deactivating the object before the second ends stops this coroutine, so the effect would
        // not rejoin the pool.
        yield return new WaitForSeconds(waitTime);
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
