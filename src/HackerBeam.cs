/*
 * Pools beams that a Stretcher spans between two transforms. FetchFromCache reuses or instantiates
 * a beam, sets its anchors and activates it. The caller owns the beam until handing it back to
 * ReturnToCache, which deactivates and relists it, and no timer returns beams on its own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent (typeof(Stretcher))]
public class HackerBeam : MonoBehaviour
{
    private Stretcher stretcher;

    static List<HackerBeam> cachedHits = new List<HackerBeam>();
    static int cacheSize = 0;
    public static HackerBeam FetchFromCache(Transform anchorPos, Transform target)
    {        
        HackerBeam hit = null;
        if (cachedHits.Count > 0)
        {
            hit = cachedHits[0];
            cachedHits.Remove(hit);
        }//if cache is not empty
        if (hit == null)
        {
            hit = (HackerBeam)UnityEngine.Object.Instantiate(PrefabLibrary.ActiveInstance.HackerBeam);
            cacheSize += 1;
            Debug.Log("new HackerBeam created (" + cacheSize + ")");
        }//if no object is available
        hit.SetUp(anchorPos, target);
        return hit;
    }//FetchFromCache

    /// <summary>
    /// Nothing stops a beam from being listed twice, which would let two fetches hand out the same
    /// object.
    /// </summary>
    public static void ReturnToCache(HackerBeam beam)
    {
        beam.gameObject.SetActive(false);
        cachedHits.Add(beam);
    }

    void SetUp(Transform anchorPos, Transform target)
    {
        this.stretcher.StartAnchor = anchorPos;
        this.stretcher.StopAnchor = target;

        this.gameObject.SetActive(true);	
    }

    void Awake()
    {
        this.stretcher = this.GetComponent<Stretcher>();
    }

    void LateUpdate()
    {
    }//update
    
}//class
