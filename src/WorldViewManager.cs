/*
 * Drives navigation between the star map, planets and bases. Each focus method switches the
 * DistanceCamera mode, sets which planet and base icons show, updates the GUI home mode, plays a
 * zoom sound and records the place in history. HistoryBack queues back steps that waitForZoomEnd
 * performs one at a time, waiting out each camera zoom before the next. The static instance is
 * whichever manager was enabled last.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WorldViewManager: MonoBehaviour
{

    private DistanceCamera distanceCamera; 
    static WorldViewManager activeInstance;
    /// <summary>
    /// Visited places in order; a null entry stands for the star map.
    /// </summary>
    private List<UnityEngine.Object> history = new List<UnityEngine.Object>();
    /// <summary>
    /// Back steps still to perform; a value above zero means waitForZoomEnd is running.
    /// </summary>
    private int backtrackSteps = 0;
    

    public static WorldViewManager ActiveInstance
    {
        get { return WorldViewManager.activeInstance; }
    }

	void OnEnable()
	{
        // Needs Camera.main to carry a DistanceCamera.
        distanceCamera = Camera.main.GetComponent<DistanceCamera>();
        WorldViewManager.activeInstance = this;
	}//onenable

    public void FocusOnBase(HomeBase homeBase)
    {       
        CancelInvoke("setHomeMode"); // a home mode still pending from an earlier focus on the home base
        distanceCamera.SwitchToCamMode(
         homeBase.transform, 
         distanceCamera.ModeBase, 
         homeBase.HomePlanet.OrbitRotation,
         0,
         false,
         true
         );
        PlanetManager.ActiveInstance.ShowIcons(false);
        PlanetManager.ActiveInstance.CurrentPlanet = homeBase.HomePlanet;
        BasesManager.ActiveInstance.ShowIcons(false, null);
        BasesManager.ActiveInstance.ShowBase(homeBase);

        if (homeBase == HomeBase.PlayerHomeBase)
        {
            // Entering the player's own base resets history to star map then home base, so back
            // leads to the star map.
            history.Clear();
            history.Add(null);
            // GUI home mode turns on only once the camera transition has finished; every other
            // focus cancels this pending call.
            this.Invoke("setHomeMode", distanceCamera.ModeBase.TransitionDuration);
                        
        }
        GuiMain.ActiveInstance.mainMenu.setHomeMode(homeBase == HomeBase.PlayerHomeBase);

        addHistoryitem(homeBase);

        Soundman.ActiveInstance.PlayZoom();
    }//FocusOnBase

    void setHomeMode()
    {
        GuiMain.ActiveInstance.setHomeMode(true);
    }
    
    public void FocusOnPlanet(Planet planet) 
    {
        CancelInvoke("setHomeMode");
        if (planet.IsArenaPlanet)
        {
            ArenaManager.UpdateArena();
        }

        if (planet.icon.campaignChapter != null)
        {
            CampaignManager.ActiveInstance.FillCampaignBases(planet.CampaignIndex, planet.icon.campaignChapter);
        }

        GuiMain.ActiveInstance.setHomeMode(false);
        PlanetManager.ActiveInstance.ShowIcons(false);
        PlanetManager.ActiveInstance.CurrentPlanet = planet;
        BasesManager.ActiveInstance.ShowIcons(true, planet); 
        BasesManager.ActiveInstance.ShowBase(null);

        distanceCamera.SwitchToCamMode(
         planet.transform, 
         distanceCamera.ModePlanet, 
         planet.OrbitRotation, 
         planet.transform.localEulerAngles.y,
         false,
         true 
         );
      
        addHistoryitem(planet);

        Soundman.ActiveInstance.PlayZoom();
		
		MonkeyNauts.ActiveInstance.returnMonkeysToCache();
    }//FocusOnPlanet

    public void ZoomToStarmap()
    {
        CancelInvoke("setHomeMode");
        ArenaManager.LeaveArena(); 
        GuiMain.ActiveInstance.setHomeMode(false); 

        //set star map cam mode
        distanceCamera.SwitchToCamMode(
                HomeBase.PlayerHomeBase.HomePlanet.transform,
                distanceCamera.ModeWorldmap,
                HomeBase.PlayerHomeBase.HomePlanet.OrbitRotation * 0.5f,
                0,
                false,
                true
                );
        PlanetManager.ActiveInstance.ShowIcons(true);
        PlanetManager.ActiveInstance.CurrentPlanet = null;
        BasesManager.ActiveInstance.ShowIcons(false, null);
        BasesManager.ActiveInstance.ShowBase(null);

        history.Clear();
        // Puts the home base before the star map, so back from the star map returns to the
        // player's home base.
        history.Add(HomeBase.PlayerHomeBase);
        history.Add(null);


        GuiMain.ActiveInstance.mainMenu.setHomeMode(false);
        Soundman.ActiveInstance.PlayZoom();
		
		MonkeyNauts.ActiveInstance.returnMonkeysToCache();
		
		CampaignManager.ActiveInstance.FillCampaignPlanets();
    }//ZoomToStarmap

    public void ZoomToReplayBase()
    {
        CancelInvoke("setHomeMode");
        GuiMain.ActiveInstance.setHomeMode(false);
        DistanceCamera.forceTransition = true;
        distanceCamera.SwitchToCamMode(
                HomeBase.ReplayHomeBase.transform,
                distanceCamera.ModeBase,
                HomeBase.ReplayHomeBase.HomePlanet.OrbitRotation,
                0,
                false,
                true
                );

        PlanetManager.ActiveInstance.ShowIcons(false);
        PlanetManager.ActiveInstance.CurrentPlanet = HomeBase.ReplayHomeBase.HomePlanet;
        BasesManager.ActiveInstance.ShowIcons(false, null);

        history.Clear();
        // Same reset as the star map, so back from a replay returns to the player's home base.
        history.Add(HomeBase.PlayerHomeBase);
        history.Add(null);

        DistanceCamera.forceTransition = true;
        Soundman.ActiveInstance.PlayZoom();
    }

    public void RemoveLastHistoryItem()
    {
        if (history.Count > 1)
        {
            // Drops the entry before the current one, so [null, P, B] becomes [null, B] and back
            // skips P.
            history.RemoveAt(history.Count - 2);
        }
    }

    public void addHistoryitem(UnityEngine.Object obj)
    {
        // Skips only consecutive duplicates; revisiting an earlier place adds it again.
        if (history.Count > 0 && obj == history[history.Count - 1])
        {
            return; //dont add double
        }
        history.Add(obj); 
    }
    
    protected IEnumerator waitForZoomEnd()
    {
        while (backtrackSteps > 0)
        {
            if (history.Count > 1)
            {
                // Example: [null, P, B] gives target P and leaves [null, P]; FocusOnPlanet then
                // finds P already last and adds nothing.
                UnityEngine.Object last = history[history.Count - 2];
                history.RemoveAt(history.Count - 1); 

                if (last is Planet)
                {       
                    this.FocusOnPlanet(last as Planet);
                }//if planet
                else if (last is HomeBase)
                {
                    this.FocusOnBase(last as HomeBase);
                }
                else
                {
                    // Null, or any object that is neither planet nor base, means the star map.
                    this.ZoomToStarmap();
                }            
            }//if history is present
           
            // Waits frame by frame while the camera reports ModeZoom before counting the step
            // done.
            while (distanceCamera.CurrentMode == distanceCamera.ModeZoom)
            {
               yield return new WaitForEndOfFrame();
            }
            // A step is consumed even when history had nothing to go back to.
            backtrackSteps--;
        }
        if (backtrackSteps < 0)
        {
            Debug.LogWarning("Invalid number of backtracking steps! Fixing.");
            backtrackSteps = 0;
        }
    }//wait for zoom end

    public void HistoryBack()
    {
        if (history.Count <= 1)
        {
            return;
        }

        backtrackSteps++;
        // Only the first queued step starts the coroutine; presses during a zoom just raise the
        // count that the running loop drains.
        if (backtrackSteps == 1)
        {
            StartCoroutine(waitForZoomEnd());
        }

    }//HistoryBack

	void Update()
	{
		
	}//update
		
	void OnDisable()
	{
		
	}//ondisable

}//class
