/*
 * Plays a building's destruction. Create takes a pooled or new effect and puts it beside the
 * destroyed view, then triggers a cheer, a flare and a big camera shake. It also breaks every mesh
 * under the view that is not tagged Indestructible into BuildingFractureFx debris. A coroutine
 * parks the effect back in the pool after two seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuildingDestoyFx : MonoBehaviour
{
    public ParticleSystem Sparks;

    static List<BuildingDestoyFx> cachedHits = new List<BuildingDestoyFx>();
    static int cacheSize = 0;
    public static void Create(GameObject view)
    {
        //remember parent
        Transform parent = view.transform.parent;
        BuildingDestoyFx effect = null;
        if (cachedHits.Count > 0)
        {
            effect = cachedHits[0];
            cachedHits.Remove(effect);
        }
        if (effect == null)
        {
            effect = (BuildingDestoyFx)UnityEngine.Object.Instantiate(PrefabLibrary.ActiveInstance.BuildingDestoyFx);
            cacheSize += 1;
        }
        effect.transform.parent = parent;

        // Copying the local position is valid only because the effect was just given the view's
        // own parent.
        effect.transform.localPosition = view.transform.localPosition;
        effect.gameObject.SetActive(true);
        effect.returnSoon();

        Soundman.ActiveInstance.MonkeyCheer(2f);


        JJAbramsFlare.Create(effect.gameObject);

        // GetComponentsInChildren also returns a renderer on the view itself, so that mesh is
        // fractured too unless tagged Indestructible.
        MeshRenderer[] meshes = view.GetComponentsInChildren<MeshRenderer>();

        foreach (MeshRenderer mesh in meshes)
        {
            if (mesh.gameObject.tag != "Indestructible")
            {
                BuildingFractureFx.Create(parent, mesh);
            }//if not indestructible
        }

        CameraShake.ActiveInstance.ShakeBig();
    }//create

    public void createSparks()
    {
    }//createSparks

    public void returnSoon()
    {
        this.StartCoroutine(ReturnToCache(2f));
    }
    IEnumerator ReturnToCache(float waitTime)
    {

        // The object must stay active for the whole wait, because deactivating a GameObject stops
        // its coroutines and the effect would then never rejoin the pool.
        yield return new WaitForSeconds(waitTime);
        this.gameObject.SetActive(false);

        this.gameObject.transform.parent = PrefabLibrary.ActiveInstance.ObjectCache;
        cachedHits.Add(this);
    }

    void OnEnable() 
	{
		
	}//onenable
	
	void OnDisable()
	{
		
	}//ondisable
	
}//class
