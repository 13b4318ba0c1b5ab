/*
 * Turns each registered building's production rate into whole resource units, transferred on a
 * one-second real-time tick. Start and Stop keep at most one timer per building in a static
 * dictionary. Initialize clears that dictionary and registers TickCallback with MasterTimer at a
 * one-second interval. Each tick adds the buffed per-second rate to a fractional carry for every
 * elapsed second and moves only the whole part into the building.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildingResourceTimer
{
  private int remainingSeconds;
  private float resourceProgressTotal;
  private Building building;
  private const int IntervalSeconds = 1;
  private static Dictionary<Building, BuildingResourceTimer> allTimers = new Dictionary<Building, BuildingResourceTimer>();

  public static void Start(Building building)
  {
    if (BuildingResourceTimer.allTimers.ContainsKey(building))
      return;
    new BuildingResourceTimer()
    {
      remainingSeconds = 1,
      resourceProgressTotal = 0.0f,
      building = building
    }.Register();
  }

  public static void Stop(Building building)
  {
    if (!BuildingResourceTimer.allTimers.ContainsKey(building))
      return;
    BuildingResourceTimer.allTimers[building].Destroy();
    BuildingResourceTimer.allTimers.Remove(building);
  }

  public static void UpdateAll()
  {
    // A zero-second tick accrues nothing, because every countdown starts at 1 and is left at 1
    // after each tick.
    BuildingResourceTimer.TickCallback(0);
  }

  private void Destroy()
  {
    this.Deregister();
  }

  public static void Initialize()
  {
    // The timers are copied to an array first, because Destroy removes entries from the dictionary
    // being iterated.
    BuildingResourceTimer[] timers = new BuildingResourceTimer[BuildingResourceTimer.allTimers.Values.Count];
    BuildingResourceTimer.allTimers.Values.CopyTo(timers, 0);
    foreach (BuildingResourceTimer buildingResourceTimer in timers)
      buildingResourceTimer.Destroy();
    BuildingResourceTimer.allTimers.Clear();
    MasterTimer.RegisterCallback(BuildingResourceTimer.TickCallback, IntervalSeconds, MasterTimer.Mode.Realtime);
  }

  public static void TickCallback(int secondsSinceLastTick)
  {
    User player = GameState.Player;
    foreach (BuildingResourceTimer resourceTimer in BuildingResourceTimer.allTimers.Values)
    {
      Building building = resourceTimer.building;
      // The rate plus its buffed share is divided by 3600. For example, 360 with a 0.5 buff gives
      // (360 + 180) / 3600 = 0.15 units per second.
      float ratePerSecond = (building.Template.ProductionRate + building.Template.ProductionRate * player.GetBuffValue(building, Properties.ResourceRate)) * 0.00027777778f;
      resourceTimer.remainingSeconds -= secondsSinceLastTick;
      // Each elapsed second adds one rate step. With 3 seconds the countdown goes from 1 to -2,
      // and the loop adds three steps, ending back at 1.
      while (resourceTimer.remainingSeconds <= 0)
      {
        resourceTimer.resourceProgressTotal += ratePerSecond;
        ++resourceTimer.remainingSeconds;
      }
      // Only the integer part is transferred and the fraction carries over, so 2.3 sends 2 and
      // keeps 0.3.
      int wholeUnits = Mathf.FloorToInt(resourceTimer.resourceProgressTotal);
      resourceTimer.resourceProgressTotal -= wholeUnits;
      if (wholeUnits >= 1)
      {
        building.TransferResource(wholeUnits);
        // Main reactor transfers also refresh the player's energy stats.
        if (building.Template.TypeID == BuildingTypes.MainReactor)
          PlayerStats.ActiveInstance.UpdateEnergy();
      }
    }
  }

  private void Register()
  {
    if (BuildingResourceTimer.allTimers.ContainsValue(this))
      return;
    BuildingResourceTimer.allTimers.Add(this.building, this);
  }

  private void Deregister()
  {
    if (!BuildingResourceTimer.allTimers.ContainsValue(this))
      return;
    BuildingResourceTimer.allTimers.Remove(this.building);
  }
}
