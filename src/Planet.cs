using System.Collections.Generic;
using UnityEngine;

public class Planet : MonoBehaviour
{

    public bool IsPlayerPlanet;
    public bool IsArenaPlanet;
    public bool IsCampaignPlanet;
    public bool IsReplayPlanet;
    public int CampaignIndex = -1;

    public float OrbitRotation;
    public GameObject planetObj;

    private bool rotationFrozen;

    public PlanetIcon icon { get; private set; }
    public List<HomeBase> Homebases { get; private set; }

    public void FreezePlanetRotation(bool value)
    {
        rotationFrozen = value;
    }//FreezePlanetRotation

    void Awake()
    {
        Homebases = new List<HomeBase>(GetComponentsInChildren<HomeBase>());
        foreach (HomeBase homeBase in Homebases)
        {
            homeBase.HomePlanet = this;
        }
        PlanetManager.Planets.Add(this);
    }//awake

    void Start()
    {
        icon = (PlanetIcon)Instantiate(PrefabLibrary.ActiveInstance.planetInfo);
        icon.transform.parent = PrefabLibrary.ActiveInstance.ParentGuiWorld;
        icon.Init(GuiColors.ActiveInstance.GuiBaseColor);
        icon.SetZoomtarget(this);
    }//start

    void Update()
    {
        if (!rotationFrozen)
        {
            planetObj.transform.Rotate(Vector3.up, OrbitRotation * Time.deltaTime);
        }
    }//update

    void OnDestroy()
    {
        PlanetManager.Planets.Remove(this);
    }//ondestroy

}//class
