/*
 * Sends a unit on a timed round trip to a target. Initialize makes one hidden world copy of the
 * GUI model under the home planet, and StartFlight needs that copy to exist. StartFlight launches
 * it at the target, then delayed Invoke calls run DigForCrystal and ReturnToPlayer, which report
 * to the active ExplorationScreen.
 */
using System;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class CrystalMiner : MonoBehaviour
{
    public GameObject ModelHolder;
    public GameObject GuiModel;
    GameObject WorldModel;
    bool inited;
    Transform target;

    public float TravelTime = 5;
    public float DigTime = 1;

    void Awake()
    {
        
    }

    public void Show(bool value = true)
    {
        gameObject.SetActive(value);
        Debug.Log("Miner setactive " + value);
    }

    public void Initialize()
    {
        // Repeat calls return early, so only one world copy is ever made.
        if (inited)
            return;
        WorldModel = (GameObject)GameObject.Instantiate(GuiModel);
        WorldModel.transform.localScale = new Vector3(3, 3, 3);
        WorldModel.transform.parent = HomeBase.PlayerHomeBase.HomePlanet.transform;
        LayerID.SetLayerForHierarchy(WorldModel, LayerID.Default);
        WorldModel.SetActive(false);
        // This scales the GUI model's particles after cloning, so the world copy keeps its
        // original sizes and speeds. A holder x scale of 0.5 halves both values.
        ParticleSystem[] pSys = GuiModel.transform.GetComponentsInChildren<ParticleSystem>(true);
        foreach (ParticleSystem p in pSys)
        {
            p.startSize *= ModelHolder.transform.localScale.x; ;
            p.startSpeed *= ModelHolder.transform.localScale.x; ;
        }
        
        inited = true;
    }

    void OnEnable()
    {
    }

    public void StartFlight(Transform target)
    {
        this.target = target;
        WorldModel.SetActive(true);
        // Parenting the copy to the target makes it follow the target while it flies.
        WorldModel.transform.parent = target;
        
        UnitLauncher.LaunchUnit(WorldModel, target.position, TravelTime, UnityEngine.Random.Range(-20f,20f), 10, true);
        // Digging starts when the flight time ends, and the return comes DigTime later. With the
        // defaults, the return happens 5 + 1 = 6 seconds after launch.
        Invoke("DigForCrystal", TravelTime);
    }

    public void DigForCrystal()
    {
        Invoke("ReturnToPlayer", DigTime);
        ExplorationScreen.ActiveInstance.CreateDiggingFx();
    }

    public void ReturnToPlayer()
    {
        ExplorationScreen.ActiveInstance.OnProbeReturned();
    }

}
