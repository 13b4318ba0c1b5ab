using System.Collections.Generic;
using UnityEngine;

public class PlanetManager : MonoBehaviour
{

    private static readonly List<Planet> planets = new List<Planet>();

    public static PlanetManager ActiveInstance { get; private set; }

    public static List<Planet> Planets
    {
        get { return planets; }
    }

    public Planet CurrentPlanet { get; set; }

    public void ShowIcons(bool value)
    {
        foreach (Planet planet in planets)
        {
            planet.icon.ShowIcon(value);
        }
    }//ShowIcons

    void Awake()
    {
        PlanetManager.ActiveInstance = this;
    }//awake

    // The game starts on the player's planet (when the scene holds one).
    void Start()
    {
        if (HomeBase.PlayerHomeBase != null)
        {
            CurrentPlanet = HomeBase.PlayerHomeBase.HomePlanet;
        }
    }//start

}//class
