/*
 * Tracks one battle's attacking units and defending buildings in static collections. Units move
 * from waiting to deployed to destroyed, and buildings move from active to destroyed as damage
 * lands. BeginBattle fills the collections from the offence list and the opponent's base layout,
 * attaches AI and area effects to each view, asks the server to start and registers a periodic
 * tick that reports damaged and destroyed units. The server's start reply supplies BattleID and
 * starts replay recording. Targeting queries and ProcessDamage read and shrink the active
 * collections during play. EndBattle deregisters the tick, tears down AI and effects, writes
 * hitpoints back to unit data, clears the collections and sends the final update and end commands;
 * Dictionary.Add throws on a duplicate ID, so the collections must be empty before BeginBattle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// States whether a bunch of damage dealt has only damaged (but still not destroyed) a part of the sum or all units destroyed.
/// </summary>
public enum AttackResult
{
  /// <summary>
  /// ProcessDamage also returns this when Opponent is null or both target lists are null, so it
  /// does not prove that anything was hit.
  /// </summary>
  AllDestroyed,
  SomeStillActive
};

/// <summary>
/// A utility class for managing various aspects of battles.
/// </summary>
public sealed class BattleManager
{
  #region  Fields

  /// <summary>
  /// Units keyed by Item.ID that were brought with hitpoints above zero but have not dropped yet;
  /// EnterBattle moves them to activeOffence. The constructor numbers here and below are initial
  /// capacities only, not limits.
  /// </summary>
  private static Dictionary<int, Unit> inactiveOffence = new Dictionary<int, Unit>(45);
  /// <summary>
  /// Deployed units whose status is still Active; the private ProcessDamage removes an entry as
  /// soon as its status leaves Active.
  /// </summary>
  private static Dictionary<int, Unit> activeOffence = new Dictionary<int, Unit>(45);
  /// <summary>
  /// Buildings still standing, keyed by building ID; when it becomes empty IsBattleWon returns
  /// true.
  /// </summary>
  private static Dictionary<int, Building> activeBuildings = new Dictionary<int, Building>(97);
  /// <summary>
  /// Units newly destroyed in ProcessDamage; the tick and EndBattle report each of them with 0
  /// hitpoints, and general buffs still reach them.
  /// </summary>
  private static List<Unit> destroyedOffence = new List<Unit>(45);
  /// <summary>
  /// Read only by EndBattle, so each destroyed building's battle state is deactivated.
  /// </summary>
  private static List<Building> destroyedBuildings = new List<Building>(97);

  /// <summary>
  /// AbsorbDamage effects per side, filled by ActivateAreaEffect without duplicates and searched by
  /// the two FindClosestBlockingProtector methods.
  /// </summary>
  private static List<AreaEffect> offensiveProtectors = new List<AreaEffect>(2);
  private static List<AreaEffect> defensiveProtectors = new List<AreaEffect>(2);
  /// <summary>
  /// Only defensive slow downs are registered; an offensive one is logged as an error and skipped.
  /// </summary>
  private static List<AreaEffect> defensiveSlowDowns = new List<AreaEffect>(2);

  /// <summary>
  /// True only for non-campaign battles; every replay call in this class is skipped while it is
  /// false.
  /// </summary>
  private static bool isRecording = false;
  #endregion

  #region Properties

  /// <summary>
  /// Set by BeginBattle and nulled by EndBattle and Initialize; the public ProcessDamage does
  /// nothing while it is null.
  /// </summary>
  public static User Opponent { get; private set; }

  /// <summary>
  /// Empty until the server's start response arrives; EndBattle does not reset it, so its closing
  /// commands still carry it.
  /// </summary>
  public static string BattleID { get; private set; }

  #endregion

  #region Methods

  /// <summary>
  /// Must run before the first BeginBattle so the start response can set BattleID; update responses
  /// are registered but ignored.
  /// </summary>
  public static void NetworkSetup()
  {
    CommandProcessor.RegisterCallback(typeof( ClientCmdBattleStartResp ), BattleBeginCallback);
    CommandProcessor.RegisterCallback(typeof( ClientCmdBattleEndResp ), BattleEndCallback);
    CommandProcessor.RegisterCallback(typeof( ClientCmdBattleUpdateResp ), BattleUpdateCallback);
  }
  
  /// <summary>
  /// Initialize for a battle. Clears all the battle collections and state.
  /// </summary>
  public static void Initialize()
  {
    inactiveOffence.Clear();
    activeOffence.Clear();
    activeBuildings.Clear();
    destroyedOffence.Clear();
    destroyedBuildings.Clear();
    offensiveProtectors.Clear();
    defensiveProtectors.Clear();
    defensiveSlowDowns.Clear();

    isRecording = false;

    Opponent = null;
    BattleID = string.Empty;
  }

  /// <summary>
  /// Begins the battle. Supply the offence's unit views along with the defender's base layout.
  /// </summary>
  public static void BeginBattle(List<Unit> offence, User opponent, bool isCampaignBattle)
  {
    // Buffs are cleared on GameState.Opponent, not on the opponent parameter passed in.
    GameState.Opponent.ClearGlobalBuildingBuffs();

    isRecording = !isCampaignBattle;
    Opponent = opponent;

    List<Building> buildings = new List<Building>();
    List<Unit> units = new List<Unit>();

    opponent.BaseLayout.CopyBuildingsTo(buildings);
    foreach (Unit unit in offence)
    {
      // Units at zero or negative hitpoints are left out entirely, so EnterBattle later ignores
      // them and the replay does not include them.
      if(unit.DAO.hitpoints > 0)
      {
        // Add throws if two offence units share an Item.ID.
        inactiveOffence.Add(unit.Item.ID, unit);
        units.Add(unit);
      }
    }

    foreach (Building building in buildings)
    {
      activeBuildings.Add(building.ID, building);

      // The battle state is initialized and activated first because InitializeAI stores a new
      // AIState on it and each area effect is initialized with it.
      building.BattleState.Initialize(building, false);
      building.BattleState.ActivateForBattle();

      // The true flag sends building protectors to defensiveProtectors and gives the AI its
      // defensive setting.
      InitializeAI(building.View, building.BattleState, true);
      InitializeAreaEffects(building.View, building.BattleState, true);
    }

    Healthbar.CreateForBattleBuildings(buildings);

    if (isRecording)
    {
      // Only the starting roster is prepared here; recording itself begins in BattleBeginCallback
      // once BattleID is known.
      BattleReplay.PrepareRecording(buildings, units);
    }

    // Start battle
    var battleID = isCampaignBattle ? string.Empty : opponent.DAO._id;
    // The start command carries the opponent's ID, or an empty string in a campaign; the server
    // reply sets BattleID.
    ServerQueue.PushToServer(new ServerCmdBattleStart(battleID));
    // Registered with Realtime mode; EndBattle must deregister with the same callback and mode.
    MasterTimer.RegisterCallback(BattleUpdateTickCallback, GameConfiguration.BattleUpdateInterval, MasterTimer.Mode.Realtime);
  }

  /// <summary>
  /// Ends the battle that is currently running.
  /// </summary>
  public static void EndBattle()
  {
    GameState.Opponent.ClearGlobalBuildingBuffs();

    // Stops the tick before the collections it reads are torn down and cleared below.
    MasterTimer.DeregisterCallback(BattleUpdateTickCallback, MasterTimer.Mode.Realtime);

    string winnerID, loserID;
    // Any outcome other than no buildings left counts as a win for the opponent, even if both
    // sides still have units.
    if (!IsBattleWon())
    {
      winnerID = Opponent.DAO._id;
      loserID = GameState.Player.DAO._id;
    }
    else
    {
      winnerID = GameState.Player.DAO._id;
      loserID = Opponent.DAO._id;
    }
    
    // A flat list of pairs, unit ID followed by remaining hitpoints. For example, a damaged unit 7
    // adds 7, 85 and a destroyed unit 9 adds 9, 0.
    var killedUnitIds = new System.Collections.ObjectModel.Collection<int>();
    //well end them if we havn't already...
    foreach (Unit unit in activeOffence.Values)
    {
      // The general's damage buff is withdrawn so the units it buffed do not keep the bonus after
      // the battle.
      if (UnitTypes.IsGeneral(unit.Template.TypeID))
      {
        StopGeneralBuff(unit);
      }

      // Hitpoints are rounded up, so HullStrength 200 at integrity 0.421 gives 84.2, stored as 85.
      // Units at full integrity are not reported, but their hitpoints are still written back.
      var hitPoints = Mathf.CeilToInt(unit.Template.HullStrength * unit.BattleState.HullIntegrity);
      if (unit.BattleState.HullIntegrity < 1.0f)
      {
        killedUnitIds.Add(unit.Item.ID);
        killedUnitIds.Add(hitPoints);
      }
      unit.BattleState.DeactivateAfterBattle();
      // The shield is recharged after deactivation, so the unit leaves the battle with its shield
      // restored.
      unit.BattleState.RechargeShield();
      unit.DAO.hitpoints = hitPoints;

      // Views destroyed by DespawnDestroyedUnit are null, so this guard skips the teardown for
      // those units.
      if (unit.View != null)
      {
        DeinitializeAreaEffects(unit.View, false);
        DeinitializeAI(unit.View);
        unit.View.SetActive(false);
        BattleGrid.ExcludeAttacker(unit);
      }
    }

    foreach (Unit unit in destroyedOffence)
    {
      unit.BattleState.DeactivateAfterBattle();
      killedUnitIds.Add(unit.Item.ID);
      killedUnitIds.Add(0);
      unit.DAO.hitpoints = 0;
    }
    
    // Surviving buildings lose their defensive area effects and AI; destroyed buildings already
    // had these removed in ProcessDamage.
    foreach (Building building in activeBuildings.Values)
    {
      building.BattleState.DeactivateAfterBattle();

      if (building.View != null)
      {
        DeinitializeAreaEffects(building.View, true);
        DeinitializeAI(building.View);
      }
    }
    
    foreach (Building building in destroyedBuildings)
    {
      building.BattleState.DeactivateAfterBattle();
    }

    // Replay bytes exist only for recorded battles; otherwise an empty array is sent in the end
    // command.
    byte[] bytes = null;
    if (isRecording)
    {
      bytes = BattleReplay.EndRecording(true);
    }
    else
    {
      bytes = new byte[]{};
    }

    // Same reset as Initialize except BattleID, which the two commands below still need.
    inactiveOffence.Clear();
    activeOffence.Clear();
    activeBuildings.Clear();
    destroyedOffence.Clear();
    destroyedBuildings.Clear();
    offensiveProtectors.Clear();
    defensiveProtectors.Clear();
    defensiveSlowDowns.Clear();

    isRecording = false;
    Opponent = null;

    // Healthbars are cleared after the collections, because the teardown above no longer needs
    // them.
    Healthbar.ClearAfterBattle();

    // Send end of battle server message to sync data up
    var updateResults = new System.Collections.ObjectModel.Collection<int>();
    // The final update uses the same ID and hitpoint pair format as the periodic tick.
    var serverCmdBattleUpdate = new ServerCmdBattleUpdate(BattleID, killedUnitIds);
    var serverCmdBattleEnd = new ServerCmdBattleEnd(BattleID,
                                                    updateResults,
                                                    updateResults,
                                                    bytes,
                                                    winnerID,
                                                    loserID);

    // The update is queued before the end command, so the server receives the final hitpoints
    // first.
    ServerQueue.PushToServer(serverCmdBattleUpdate);
    ServerQueue.PushToServer(serverCmdBattleEnd);
  }
  
  /// <summary>
  /// Determines whether the battle is won. It is won if there are no buildings left.
  /// </summary>
  public static bool IsBattleWon()
  {
    // Count is never negative, so this is true exactly when no building remains active.
    return activeBuildings.Count <= 0;
  }
  
  /// <summary>
  /// Determines whether the battle is lost. It is lost if there are no attackers left.
  /// </summary>
  public static bool IsBattleLost()
  {
    // Lost when no units wait to drop and none are deployed; destroyed units do not count. If the
    // offence brought no living units, this is true from the start.
    return inactiveOffence.Count <= 0 && !(activeOffence.Count > 0);
  }

  /// <summary>
  /// On each interval, sends a flat list of ID and hitpoint pairs for active units below full
  /// integrity and for all destroyed units. Destroyed units are re-sent on every tick, and
  /// undeployed units are never included.
  /// </summary>
  public static void BattleUpdateTickCallback(int secondsSinceLastTick)
  {
    var deathAndDests = new System.Collections.ObjectModel.Collection<int>();

    foreach (Unit unit in activeOffence.Values)
    {
      var hitPoints = Mathf.CeilToInt(unit.Template.HullStrength * unit.BattleState.HullIntegrity);
      if (unit.BattleState.HullIntegrity < 1.0f)
      {
        deathAndDests.Add(unit.Item.ID);
        deathAndDests.Add(hitPoints);
      }
    }
    foreach (var unit in destroyedOffence)
    {
      deathAndDests.Add(unit.Item.ID);
      deathAndDests.Add(0);
      // Zeroing stored hitpoints here keeps unit data consistent even if EndBattle never runs.
      unit.DAO.hitpoints = 0;
    }

    var serverCmdBattleUpdate = new ServerCmdBattleUpdate(BattleID, deathAndDests);
    ServerQueue.PushToServer(serverCmdBattleUpdate);
  }

  /// <summary>
  /// Does nothing unless recording; the event goes to the replay track stored on the given battle
  /// state.
  /// </summary>
  public static void RecordEvent(BattleState battleState, ReplayEventType eventType, ushort value)
  {
    if (isRecording)
    {
      ReplayManager.RecordEvent(battleState.ReplayTrackIndex, eventType, value);
    }
  }

  /// <summary>
  /// Called from EnterBattle after the unit is activated; the unit is included in the recording
  /// before its Spawn event is written.
  /// </summary>
  public static void RecordUnitSpawn(Unit unit)
  {
    if (isRecording)
    {
      BattleReplay.IncludeInRecording(unit);
      RecordEvent(unit.BattleState, ReplayEventType.Spawn, 0);
    }
  }

  /// <summary>
  /// Tests the segment from beginLocal to endLocal against each powered protector sphere of one
  /// side, centred at the protector's position with radius Range. It keeps the intersection nearest
  /// to beginLocal. The ref values are written only on a hit; on false they keep what the caller
  /// passed in.
  /// </summary>
  public static bool FindClosestBlockingProtectorBetween(bool findOffensive,
                                                         Vector3 beginLocal,
                                                         Vector3 endLocal,
                                                         ref BattleState protector,
                                                         ref Vector3 closestIntersection)
  {
    bool result = false;
    float closestDistanceSqr = float.MaxValue;
    float curDistanceSqr;

    List<AreaEffect> effectList;
    if (findOffensive)
    {
      effectList = offensiveProtectors;
    }
    else
    {
      effectList = defensiveProtectors;
    }

    BattleState tempBs = null;
    Vector3 tempPos;
    Vector3 tempIntersTst = Vector3.zero;

    foreach (AreaEffect effect in effectList)
    {
      tempBs = effect.BattleState;

      // A protector whose shield energy is zero or less does not block.
      if (tempBs.ShieldEnergy <= 0) {
        continue;
      }

      tempPos = tempBs.ViewTransform.localPosition;
      if (RangeChecks.SegmentSphereIntersection(beginLocal, endLocal, tempPos, tempBs.Range, ref tempIntersTst))
      {
        // Squared distances give the same ordering as real distances without a square root.
        curDistanceSqr = (beginLocal - tempIntersTst).sqrMagnitude;
        if (curDistanceSqr < closestDistanceSqr)
        {
          result = true;
          closestDistanceSqr = curDistanceSqr;
          protector = tempBs;
          closestIntersection = tempIntersTst;
        }
      }
    }

    return result;
  }

  /// <summary>
  /// Finds the nearest powered protector of one side whose sphere contains the point. With Range
  /// 10, a point 8 away passes because 64 &lt; 100, while a point exactly 10 away fails the strict
  /// test. The protector ref is left unchanged when nothing is found.
  /// </summary>
  public static bool FindClosestBlockingProtectorAt(bool findOffensive, Vector3 localPosition, ref BattleState protector)
  {
    bool result = false;
    float closestDistanceSqr = float.MaxValue;
    float curDistanceSqr;

    List<AreaEffect> effectList;
    if (findOffensive)
    {
      effectList = offensiveProtectors;
    }
    else
    {
      effectList = defensiveProtectors;
    }
    
    BattleState tempBs;
    Vector3 tempPos;

    foreach (AreaEffect effect in effectList)
    {
      tempBs = effect.BattleState;

      if (tempBs.ShieldEnergy <= 0) {
        continue;
      }

      tempPos = tempBs.ViewTransform.localPosition;
      curDistanceSqr = (localPosition - tempPos).sqrMagnitude;
      if (curDistanceSqr < tempBs.Range*tempBs.Range && curDistanceSqr < closestDistanceSqr)
      {
        result = true;
        closestDistanceSqr = curDistanceSqr;
        protector = tempBs;
      }
    }

    return result;
  }

  /// <summary>
  /// Routes an effect to a list by its type and side, ignoring one that is already registered.
  /// Offensive slow downs and invalid or unknown types only log an error and stay unregistered.
  /// </summary>
  private static void ActivateAreaEffect(AreaEffect areaEffect, bool isDefensive)
  {
    List<AreaEffect> effectList = null;

    switch (areaEffect.Type)
    {
    case AreaEffectType.AbsorbDamage:
      if (isDefensive)
      {
        effectList = defensiveProtectors;
      }
      else
      {
        effectList = offensiveProtectors;
      }
      break;

    case AreaEffectType.SlowDown:
      if (isDefensive)
      {
        effectList = defensiveSlowDowns;
      }
      else
      {
        Debug.LogError( "The offensive slow down area effect on " + areaEffect.BattleState.ViewTransform.name + " is not supported! Please correct it in the prefab or implement it in the code. (Sam T.)");
      }
      break;

    case AreaEffectType.None:
    case AreaEffectType.__InternalCount:
      Debug.LogError( "The area effect type " + areaEffect.Type + " on " + areaEffect.BattleState.ViewTransform.name + " is invalid! Please correct it in the prefab. (Sam T.)");
      break;

    default:
      Debug.LogError( "The area effect type " + areaEffect.Type + " on " + areaEffect.BattleState.ViewTransform.name + " is unknown! Please implement it in the code. (Sam T.)");
      break;
    }

    if (effectList != null && !effectList.Contains(areaEffect))
    {
      effectList.Add(areaEffect);
    }
  }

  /// <summary>
  /// Uses the same routing as ActivateAreaEffect and removes the effect if present; an effect that
  /// was never registered is silently ignored.
  /// </summary>
  private static void DeactivateAreaEffect(AreaEffect areaEffect, bool isDefensive)
  {
    List<AreaEffect> effectList = null;

    switch (areaEffect.Type)
    {
    case AreaEffectType.AbsorbDamage:
      if (isDefensive)
      {
        effectList = defensiveProtectors;
      }
      else
      {
        effectList = offensiveProtectors;
      }
      break;

    case AreaEffectType.SlowDown:
      if (isDefensive)
      {
        effectList = defensiveSlowDowns;
      }
      else
      {
        Debug.LogError( "The offensive slow down area effect on " + areaEffect.BattleState.ViewTransform.name + " is not supported! Please correct it in the prefab or implement it in the code. (Sam T.)");
      }
      break;

    case AreaEffectType.None:
      Debug.LogError( "The area effect type " + areaEffect.Type + " on " + areaEffect.BattleState.ViewTransform.name + " is invalid! Please correct it in the prefab. (Sam T.)");
      break;

    case AreaEffectType.__InternalCount:
      Debug.LogError( "The area effect type " + areaEffect.Type + " on " + areaEffect.BattleState.ViewTransform.name + " is invalid! Please correct it in the prefab. (Sam T.)");
      break;

    default:
      Debug.LogError( "The area effect type " + areaEffect.Type + " on " + areaEffect.BattleState.ViewTransform.name + " is unknown! Please implement it in the code. (Sam T.)");
      break;
    }
    
    if (effectList != null)
    {
      int effectIndex = effectList.IndexOf(areaEffect);
      if (effectIndex >= 0)
      {
        effectList.RemoveAt(effectIndex);
      }
    }
  }

  /// <summary>
  /// Every AreaEffect on the view receives the battle state before registration, because protector
  /// lookups read its shield energy, position and range. A null view is skipped.
  /// </summary>
  private static void InitializeAreaEffects(GameObject target, BattleState battleState, bool isDefensive)
  {
    if (target == null) {
      return;
    }

    var effects = target.GetComponents<AreaEffect>();
    if (effects != null && effects.Length > 0)
    {
      foreach (var effect in effects)
      {
        effect.Initialize(battleState);
        ActivateAreaEffect(effect, isDefensive);
      }
    }
  }

  /// <summary>
  /// Only unregisters the effects; their stored battle state is left as it was.
  /// </summary>
  private static void DeinitializeAreaEffects(GameObject target, bool isDefensive)
  {
    if (target == null) {
      return;
    }
    
    var effects = target.GetComponents<AreaEffect>();
    if (effects != null && effects.Length > 0)
    {
      foreach (var effect in effects)
      {
        DeactivateAreaEffect(effect, isDefensive);
      }
    }
  }
  
  /// <summary>
  /// Adds the general's Special as a fraction (Special 15 becomes 0.15) to every offence unit whose
  /// TypeID equals the general's filter, whether waiting, deployed or destroyed, so units that drop
  /// later are already buffed. A filter of zero or less means no buff.
  /// </summary>
  public static void StartGeneralBuff(Unit unit)
  {
    int typeFilter = UnitTypes.GetTypeFilterForGeneral(unit.Template.TypeID);
    if (typeFilter <= 0)
      return;

    float damageBuff = unit.Template.Special * 0.01f;

    foreach(var otherUnit in activeOffence.Values)
    {
      if (otherUnit.Template.TypeID == typeFilter)
      {
        otherUnit.BattleState.AddDamageBuff(damageBuff);
      }
    }

    foreach(var otherUnit in inactiveOffence.Values)
    {
      if (otherUnit.Template.TypeID == typeFilter)
      {
        otherUnit.BattleState.AddDamageBuff(damageBuff);
      }
    }

    foreach(var otherUnit in destroyedOffence)
    {
      if (otherUnit.Template.TypeID == typeFilter)
      {
        otherUnit.BattleState.AddDamageBuff(damageBuff);
      }
    }
  }

  /// <summary>
  /// Removes the same amount from the same three sets; the amount is recomputed from
  /// Template.Special, so it only matches the earlier buff while Special is unchanged.
  /// </summary>
  public static void StopGeneralBuff(Unit unit)
  {
    int typeFilter = UnitTypes.GetTypeFilterForGeneral(unit.Template.TypeID);
    if (typeFilter <= 0)
      return;
    
    float damageBuff = unit.Template.Special * 0.01f;
    
    foreach(var otherUnit in activeOffence.Values)
    {
      if (otherUnit.Template.TypeID == typeFilter)
      {
        otherUnit.BattleState.RemoveDamageBuff(damageBuff);
      }
    }
    
    foreach(var otherUnit in inactiveOffence.Values)
    {
      if (otherUnit.Template.TypeID == typeFilter)
      {
        otherUnit.BattleState.RemoveDamageBuff(damageBuff);
      }
    }
    
    foreach(var otherUnit in destroyedOffence)
    {
      if (otherUnit.Template.TypeID == typeFilter)
      {
        otherUnit.BattleState.RemoveDamageBuff(damageBuff);
      }
    }
  }

  /// <summary>
  /// Enters a unit into battle. This should be called whenever a unit drops from a dropship.
  /// </summary>
  public static void EnterBattle(Unit unit)
  {
    // Only units still waiting in inactiveOffence can enter; unknown IDs and repeated calls return
    // here.
    var unitid = unit.Item.ID;
    if (!inactiveOffence.ContainsKey(unitid))
      return;
    
    activeOffence.Add(unitid, unit);
    unit.BattleState.Initialize(unit, false);
    unit.BattleState.ActivateForBattle();
    inactiveOffence.Remove(unitid);

    GameObject view = unit.View;
    // The view is activated before its AI and area effects are set up on it.
    view.SetActive(true);

    // Start up graphics
    InitializeAI(view, unit.BattleState, false);
    InitializeAreaEffects(view, unit.BattleState, false);

    // The buff starts after the general is in activeOffence, so buffs reach units already deployed
    // as well as those still waiting.
    if (UnitTypes.IsGeneral(unit.Template.TypeID))
    {
      StartGeneralBuff(unit);
    }

    if (isRecording)
    {
      RecordUnitSpawn(unit);
    }
  }

  /// <summary>
  /// Plays the destruction effect, removes a villager and excludes the building from the layout.
  /// Unlike DespawnDestroyedUnit, this method does not destroy the view object.
  /// </summary>
  public static void DespawnDestroyedBuilding(Building building, BaseLayout layout)
  {
    // Show smoke and stuff
    // Despawn the building and exclude it from the layout
    GameObject view = building.View;

    BuildingDestoyFx.Create(view);
    MonkeyNauts.ActiveInstance.RemoveAVillager();

    layout.Exclude(building);
  }

  /// <summary>
  /// Destroys the view and nulls the reference, so callers must remove AI and area effects
  /// beforehand, as ProcessDamage does.
  /// </summary>
  public static void DespawnDestroyedUnit(Unit unit)
  {
    GameObject view = unit.View;
    BuildingDestoyFx.Create(view);
    MonkeyNauts.ActiveInstance.EjectMonkey(view.transform);
    UnityEngine.Object.Destroy(view);
    unit.View = null;
  }

  /// <summary>
  /// Applies damage to the given targets and despawns the ones that get destroyed.
  /// </summary>
  public static AttackResult ProcessDamage( int value,
                                            List<BattleState> offenceTargets,
                                            List<BattleState> buildingTargets)
  {
    // Applies the same damage to every target in each non-null list. The result stays AllDestroyed
    // only if every target was newly destroyed by this call. For example, if 2 of 3 units die, 2 <
    // 3 gives SomeStillActive; a target that was already destroyed also counts as still active.
    AttackResult result = AttackResult.AllDestroyed;

    if (Opponent == null) {
      return result;
    }
    
    BattleStatus curStatus;
    bool destroyedWasReached;
    int numDestroyed;

    // Check and apply damage to the offence targets
    if (offenceTargets != null)
    {
      numDestroyed = 0;

      Unit unit;
      foreach (BattleState tempBs in offenceTargets)
      {
        destroyedWasReached = tempBs.Status != BattleStatus.Destroyed;
        // The private overload also removes the unit from activeOffence once its status leaves
        // Active.
        curStatus = ProcessDamage(value, tempBs, tempBs.ID, activeOffence);
        destroyedWasReached = destroyedWasReached && curStatus == BattleStatus.Destroyed;

        if (destroyedWasReached)
        {
          // The unit is found through GameState by the battle state's ID, since the collection
          // entry may already be removed.
          unit = GameState.FindPlayerUnit(tempBs.ID);
          GameObject unitView = unit.View;

          if (UnitTypes.IsGeneral(unit.Template.TypeID))
          {
            StopGeneralBuff(unit);
          }

          // Effects and AI are removed before DespawnDestroyedUnit destroys the view.
          DeinitializeAreaEffects(unitView, false);
          DeinitializeAI(unitView);
          
          if (isRecording)
          {
            ReplayManager.RecordEvent(tempBs.ReplayTrackIndex, ReplayEventType.Despawn, 0);
          }
          
          DespawnDestroyedUnit(unit);
          destroyedOffence.Add(unit);
          ++numDestroyed;
        }
      }

      if (numDestroyed < offenceTargets.Count)
      {
        result = AttackResult.SomeStillActive;
      }
    }

    // Check and apply damage to the building targets
    if (buildingTargets != null)
    {
      // The layout is read once, because every destroyed building in this call is excluded from
      // it.
      BaseLayout layout = Opponent.BaseLayout;
      numDestroyed = 0;

      Building building;
      foreach (BattleState tempBs in buildingTargets)
      {
        destroyedWasReached = tempBs.Status != BattleStatus.Destroyed;
        curStatus = ProcessDamage(value, tempBs, tempBs.ID, activeBuildings);
        destroyedWasReached = destroyedWasReached && curStatus == BattleStatus.Destroyed;

        if (destroyedWasReached)
        {
          building = Opponent.FindBuilding(tempBs.ID);
          GameObject buildingView = building.View;

          DeinitializeAreaEffects(buildingView, true);
          DeinitializeAI(buildingView);
          
          if (isRecording)
          {
            ReplayManager.RecordEvent(tempBs.ReplayTrackIndex, ReplayEventType.Despawn, 0);
          }
          
          DespawnDestroyedBuilding(building, layout);
          destroyedBuildings.Add(building);
          ++numDestroyed;
        }
      }

      if (numDestroyed < buildingTargets.Count)
      {
        result = AttackResult.SomeStillActive;
      }
    }

    // Healthbars and the battle UI are refreshed once per call, after all targets are processed.
    Healthbar.UpdateBattleHealthbars();
    BattleUi.ActiveInstance.UpdateBattle();

    return result;
  }

  /// <summary>
  /// Gathers all target BattleStates within a radius around a local position. A radius of 0 gathers all targets.
  /// </summary>
  public static void GatherTargetsInRange(Vector3 localPosition, float radius, List<BattleState> offenceTargets, List<BattleState> buildingTargets)
  {
    // Units use extents of Item.Width and Item.Height times 5.5 with a fixed Y of 5.5; width 2 and
    // height 1 give (11, 5.5, 5.5). A radius of zero or less includes every target, each non-null
    // list is cleared first, and a null list is skipped.
    float unitOrigExtentsMult = 5.5f;
    Vector3 scaledUnitExtents = Vector3.up * unitOrigExtentsMult;

    // Gather all offence targets
    if (offenceTargets != null)
    {
      offenceTargets.Clear();
      
      foreach (Unit unit in activeOffence.Values)
      {
        scaledUnitExtents.x = unit.Item.Width * unitOrigExtentsMult;
        scaledUnitExtents.z = unit.Item.Height * unitOrigExtentsMult;
        if (radius <= 0f || RangeChecks.IsInsideXZ(radius, localPosition, unit.View.transform.localPosition, scaledUnitExtents))
        {
          offenceTargets.Add(unit.BattleState);
        }
      }
    }

    // Gather all building targets
    if (buildingTargets != null)
    {
      buildingTargets.Clear();

      // Buildings use a footprint of 20 on each side; the main reactor branch below doubles it to
      // 40.
      float buildingOrigExtentsMult = 20f;
      Vector3 scaledBuildingExtents = Vector3.up * buildingOrigExtentsMult;
      scaledBuildingExtents.x = buildingOrigExtentsMult;
      scaledBuildingExtents.z = buildingOrigExtentsMult;

      int mainReactorTypeID = BuildingTypes.MainReactor;

      foreach (Building building in activeBuildings.Values)
      {
        // main reactor is FOUR footprints big instead of our usual ONE 
        if (building.Template.TypeID != mainReactorTypeID)
        {
          if (radius <= 0f || RangeChecks.IsInsideXZ(radius, localPosition, building.View.transform.localPosition, scaledBuildingExtents))
          {
            buildingTargets.Add(building.BattleState);
          }
        }
        else
        {
          scaledBuildingExtents.x = 2f * buildingOrigExtentsMult;
          scaledBuildingExtents.z = 2f * buildingOrigExtentsMult;
          if (radius <= 0f || RangeChecks.IsInsideXZ(radius, localPosition, building.View.transform.localPosition, scaledBuildingExtents))
          {
            buildingTargets.Add(building.BattleState);
          }
          // The single footprint is restored so later buildings in the loop are not tested with
          // the reactor's size.
          scaledBuildingExtents.x = buildingOrigExtentsMult;
          scaledBuildingExtents.z = buildingOrigExtentsMult;
        }
      }
    }
  }

  /// <summary>
  /// Gathers all target BattleStates.
  /// </summary>
  public static void GatherTargets(List<BattleState> offence, List<BattleState> buildings)
  {
    // A zero radius makes the position irrelevant and gathers every active target.
    GatherTargetsInRange(Vector3.zero, 0f, offence, buildings);
  }

  /// <summary>
  /// At most one of the two refs ends up set, and both are nulled when nothing is found. A building
  /// wins only if it is strictly closer than the nearest unit, so a tie goes to the unit. The
  /// exclude state is skipped in both searches.
  /// </summary>
  public static void FindClosest(Vector3 localPosition,
                                 bool searchOffence, bool searchBuildings,
                                 BattleState exclude,
                                 ref BattleState foundOffence,
                                 ref BattleState foundBuilding)
  {
    BattleState closestOffence = null;
    BattleState closestState = null;

    float closestDistanceSqr = float.MaxValue;
    float curDistanceSqr;

    // Check distances for each sublist
    if (searchOffence)
    {
      closestOffence = FindClosestOffence(localPosition, exclude);

      if (closestOffence != null)
      {
        curDistanceSqr = Vector3.SqrMagnitude(closestOffence.ViewTransform.localPosition - localPosition);
        closestDistanceSqr = curDistanceSqr;
        closestState = closestOffence;
      }
    }

    if (searchBuildings)
    {
      BattleState closestBase = FindClosestBuilding(localPosition, exclude);

      if (closestBase != null)
      {
        curDistanceSqr = Vector3.SqrMagnitude(closestBase.ViewTransform.localPosition - localPosition);
        if (curDistanceSqr < closestDistanceSqr)
        {
          closestState = closestBase;
        }
      }
    }

    // Check if closest is found
    if (closestState == null)
    {
      foundOffence = null;
      foundBuilding = null;
    }
    else if (closestState == closestOffence)
    {
      foundOffence = closestState;
      foundBuilding = null;
    }
    else
    {
      foundOffence = null;
      foundBuilding = closestState;
    }
  }

  /// <summary>
  /// Linear scan of deployed units that skips exclude; returns null when none remain.
  /// </summary>
  public static BattleState FindClosestOffence(Vector3 localPosition, BattleState exclude)
  {
    BattleState closest = null;

    float closestDistanceSqr = float.MaxValue;
    float curDistanceSqr;

    foreach (Unit unit in activeOffence.Values)
    {
      if (unit.BattleState == exclude)
      {
        continue;
      }

      curDistanceSqr = Vector3.SqrMagnitude(unit.View.transform.localPosition - localPosition);
      if (curDistanceSqr < closestDistanceSqr)
      {
        closestDistanceSqr = curDistanceSqr;
        closest = unit.BattleState;
      }
    }

    return closest;
  }

  /// <summary>
  /// Linear scan of standing buildings that skips exclude; returns null when none remain.
  /// </summary>
  public static BattleState FindClosestBuilding(Vector3 localPosition, BattleState exclude)
  {
    BattleState closest = null;

    float closestDistanceSqr = float.MaxValue;
    float curDistanceSqr;

    foreach (Building building in activeBuildings.Values)
    {
      if (building.BattleState == exclude)
      {
        continue;
      }

      curDistanceSqr = Vector3.SqrMagnitude(building.View.transform.localPosition - localPosition);
      if (curDistanceSqr < closestDistanceSqr)
      {
        closestDistanceSqr = curDistanceSqr;
        closest = building.BattleState;
      }
    }

    return closest;
  }

  /// <summary>
  /// Returns null for an empty list; among equally distant states, the first one in the list is
  /// kept.
  /// </summary>
  public static BattleState FilterClosest(Vector3 localPosition, List<BattleState> states)
  {
    BattleState closest = null;

    float closestDistanceSqr = float.MaxValue;
    float curDistanceSqr;

    foreach (BattleState bs in states)
    {
      curDistanceSqr = Vector3.SqrMagnitude(bs.ViewTransform.localPosition - localPosition);
      if (curDistanceSqr < closestDistanceSqr)
      {
        closestDistanceSqr = curDistanceSqr;
        closest = bs;
      }
    }

    return closest;
  }

  /// <summary>
  /// Clears filteredTargets first, then copies matching buildings in their original order.
  /// </summary>
  public static void FilterByTypeID(int typeID, List<Building> allTargets, List<Building> filteredTargets)
  {
    filteredTargets.Clear();

    if (allTargets.Count <= 0) {
      return;
    }

    foreach (var building in allTargets)
    {
      if (building.Template.TypeID == typeID)
      {
        filteredTargets.Add(building);
      }
    }
  }

  /// <summary>
  /// Creates an AIState, stores it on the battle state and initializes every AI component found on
  /// the view. All of them are enabled except DamagerAI, which is initialized but left disabled. A
  /// PlannerAI also disables the child BaseAnimator unless that animator is flagged
  /// DontDeactivateInBattle.
  /// </summary>
  private static void InitializeAI(GameObject target, BattleState battleState, bool isDefensive)
  {
    if (target == null) {
      return;
    }

    // Create a settings file for that battle state
    AIState curAIState = new AIState(battleState, isDefensive);
    battleState.AI = curAIState;
    
    // Activate and setup the AI script that was found
    MoverAI mover = target.GetComponent<MoverAI>();
    AvoidanceAI avoider = target.GetComponent<AvoidanceAI>();
    AimerAI aimer = target.GetComponent<AimerAI>();
    SpawnerAI spawner = target.GetComponent<SpawnerAI>();
    DamagerAI damager = target.GetComponent<DamagerAI>();
    HackerAI hacker = target.GetComponent<HackerAI>();
    PlannerAI planner = target.GetComponent<PlannerAI>();

    if (mover != null)
    {
      mover.Initialize(curAIState);
      mover.enabled = true;
    }
    
    if (avoider != null)
    {
      avoider.Initialize(battleState);
      avoider.enabled = true;
    }
    
    if (aimer != null)
    {
      aimer.Initialize(curAIState);
      aimer.enabled = true;
    }
    
    if (spawner != null)
    {
      spawner.Initialize(curAIState);
      spawner.enabled = true;
    }
    
    if (damager != null)
    {
      damager.Initialize(curAIState, false, false);
      damager.enabled = false;
    }
    
    if (hacker != null)
    {
      hacker.Initialize(curAIState);
      hacker.enabled = true;
    }
    
    if (planner != null)
    {
      planner.Initialize(curAIState);
      planner.enabled = true;

      // GetComponentInChildren also searches the target object itself, not only its children.
      BaseAnimator baseAnimator = target.GetComponentInChildren<BaseAnimator>();
      if (baseAnimator != null && !baseAnimator.DontDeactivateInBattle)
      {
        baseAnimator.enabled = false;
      }
    }
  }

  /// <summary>
  /// Disables every AI component present; spawner, damager and planner are disabled without a
  /// Deinitialize call. A BaseAnimator under a planner is re-enabled whether or not it was disabled
  /// before.
  /// </summary>
  private static void DeinitializeAI(GameObject target)
  {
    if (target == null) {
      return;
    }
    
    // Deactivate the AI components
    MoverAI mover = target.GetComponent<MoverAI>();
    AvoidanceAI avoider = target.GetComponent<AvoidanceAI>();
    AimerAI aimer = target.GetComponent<AimerAI>();
    SpawnerAI spawner = target.GetComponent<SpawnerAI>();
    DamagerAI damager = target.GetComponent<DamagerAI>();
    HackerAI hacker = target.GetComponent<HackerAI>();
    PlannerAI planner = target.GetComponent<PlannerAI>();

    if (mover != null)
    {
      mover.Deinitialize();
      mover.enabled = false;
    }
    
    if (avoider != null)
    {
      avoider.Deinitialize();
      avoider.enabled = false;
    }
    
    if (aimer != null)
    {
      aimer.Deinitialize();
      aimer.enabled = false;
    }
    
    if (spawner != null)
    {
      spawner.enabled = false;
    }
    
    if (damager != null)
    {
      damager.enabled = false;
    }
    
    if (hacker != null)
    {
      hacker.Deinitialize();
      hacker.enabled = false;
    }

    if (planner != null)
    {
      planner.enabled = false;

      BaseAnimator baseAnimator = target.GetComponentInChildren<BaseAnimator>();
      if (baseAnimator != null)
        baseAnimator.enabled = true;
    }
  }

  /// <summary>
  /// Targets that are not Active are left untouched and only their status is returned. Shield and
  /// hull replay events are written only when the value changed, truncated to ushort. The target is
  /// removed from the active collection once it stops being Active. IDictionary lets this accept
  /// both the unit and building dictionaries.
  /// </summary>
  private static BattleStatus ProcessDamage(int value, BattleState targetState, int targetID, System.Collections.IDictionary collection)
  {
    // If this unit has already been destroyed then ignore it
    if (targetState.Status != BattleStatus.Active)
    {
      return targetState.Status;
    }

    // Apply the damage and record any events
    int oldShieldEnergy = targetState.ShieldEnergy;
    int oldHullStrength = targetState.HullStrength;
    
    targetState.DealDamage(value);
    
    if (oldShieldEnergy != targetState.ShieldEnergy)
    {
      RecordEvent(targetState, ReplayEventType.Shield, (ushort)targetState.ShieldEnergy);
    }
    if (oldHullStrength != targetState.HullStrength)
    {
      RecordEvent(targetState, ReplayEventType.Hull, (ushort)targetState.HullStrength);
    }
    
    // Remove it from the collection of active targets
    if (targetState.Status != BattleStatus.Active && collection.Contains(targetID))
    {
      collection.Remove(targetID);
    }

    return targetState.Status;
  }

  /// <summary>
  /// Stores the server's battle reference, then starts recording now that an ID exists.
  /// </summary>
  private static void BattleBeginCallback(BaseClientCmd command, UnityEngine.Object parameter)
  {
    var cmd = (ClientCmdBattleStartResp)command;
    BattleID = cmd.battleRef;
    
    if (isRecording)
    {
      BattleReplay.BeginRecording(BattleID);
    }
  }

  /// <summary>
  /// Only a NoError response shows the result screen; any other code is ignored here.
  /// </summary>
  private static void BattleEndCallback(BaseClientCmd command, UnityEngine.Object parameter)
  {
    var cmd = (ClientCmdBattleEndResp)command;
    if (cmd.ErrorCode == (int)ErrorCode.NoError)
    {
      BattleUi.ActiveInstance.ShowResultScreen(cmd);

      // do not call EndBattle() when in this callback. It will cause quirky transitions to BattleResultState and out from it
      // since any resulting state transition would be happening inside UpdateBattle()
    }
  }
  
  /// <summary>
  /// Update responses are registered in NetworkSetup but have no effect.
  /// </summary>
  private static void BattleUpdateCallback(BaseClientCmd command, UnityEngine.Object parameter)
  {
  }
  #endregion
}
