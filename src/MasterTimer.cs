/*
 * Drives periodic callbacks in whole-second steps on two clocks: real time, and real time scaled
 * by Time.timeScale. Each clock keeps three parallel static lists (callback, interval, seconds
 * until next tick), which registration appends to together and deregistration trims at one shared
 * index. Update measures whole seconds since that clock's last tick, counts every entry down and
 * fires due callbacks. It then advances the clock's reference time only by the consumed whole
 * seconds, leaving the fraction for the next frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class MasterTimer : MonoBehaviour
{
  /// <summary>
  /// Reference times for each clock. Both start at the same real time in Awake and advance only by
  /// whole consumed seconds.
  /// </summary>
  private float lastTickTimeRT;
  private float lastTickTimeSC;
  /// <summary>
  /// The lists are static and so shared by every MasterTimer instance; index i in each list of a
  /// clock describes the same registration.
  /// </summary>
  private static List<MasterTimer.TickCallback> callbacksRT = new List<MasterTimer.TickCallback>();
  private static List<int> intervalDurationsRT = new List<int>();
  private static List<int> secondsUntilNextTicksRT = new List<int>();
  private static List<MasterTimer.TickCallback> callbacksSC = new List<MasterTimer.TickCallback>();
  private static List<int> intervalDurationsSC = new List<int>();
  private static List<int> secondsUntilNextTicksSC = new List<int>();

  private void Awake()
  {
    this.lastTickTimeRT = Time.realtimeSinceStartup;
    this.lastTickTimeSC = this.lastTickTimeRT;
  }

  private void Update()
  {
    float realtimeSinceStartup = Time.realtimeSinceStartup;
    // Flooring leaves the fraction in the gap, so 2.7 seconds since the last tick yields 2 here
    // and the 0.7 carries over.
    int realtimeSeconds = Mathf.FloorToInt(realtimeSinceStartup - this.lastTickTimeRT);
    if (realtimeSeconds >= 1)
    {
      int index = 0;
      for (int count = MasterTimer.callbacksRT.Count; index < count; ++index)
      {
        MasterTimer.secondsUntilNextTicksRT[index] -= realtimeSeconds;
        int secondsUntilNextTick = MasterTimer.secondsUntilNextTicksRT[index];
        if (secondsUntilNextTick <= 0)
        {
          int interval = MasterTimer.intervalDurationsRT[index];
          // Example: interval 5 and countdown -3 give elapsed 8, remainder 3, elapsedIntervals 5,
          // and a new countdown of 3. A countdown of exactly 0 gives remainder 0, so the countdown
          // resets to the full interval. The interval must be positive because it is the modulus.
          int elapsed = interval - secondsUntilNextTick;
          int remainder = elapsed % interval;
          int elapsedIntervals = elapsed - remainder;
          if (remainder <= 0)
            remainder = interval;
          MasterTimer.secondsUntilNextTicksRT[index] = remainder;
          // The callback gets the whole-interval seconds, not the raw seconds elapsed, and runs
          // after its countdown has been reset.
          MasterTimer.callbacksRT[index](elapsedIntervals);
        }
      }
      this.lastTickTimeRT += realtimeSeconds;
    }
    // Example: timeScale 2 and 1.6 real seconds give floor(3.2) = 3. With timeScale 0 this is
    // always 0, so the scaled clock does not tick and the division below is not reached.
    int scaledSeconds = Mathf.FloorToInt((realtimeSinceStartup - this.lastTickTimeSC) * Time.timeScale);
    if (scaledSeconds < 1)
      return;
    int scaledIndex = 0;
    for (int count = MasterTimer.callbacksSC.Count; scaledIndex < count; ++scaledIndex)
    {
      MasterTimer.secondsUntilNextTicksSC[scaledIndex] -= scaledSeconds;
      int secondsUntilNextTick = MasterTimer.secondsUntilNextTicksSC[scaledIndex];
      if (secondsUntilNextTick <= 0)
      {
        int interval = MasterTimer.intervalDurationsSC[scaledIndex];
        int elapsed = interval - secondsUntilNextTick;
        int remainder = elapsed % interval;
        int elapsedIntervals = elapsed - remainder;
        if (remainder <= 0)
          remainder = interval;
        MasterTimer.secondsUntilNextTicksSC[scaledIndex] = remainder;
        MasterTimer.callbacksSC[scaledIndex](elapsedIntervals);
      }
    }
    // The reference moves by the real time those scaled seconds took, so 3 scaled seconds at
    // timeScale 2 advance it by 1.5.
    this.lastTickTimeSC += scaledSeconds / Time.timeScale;
  }

  /// <summary>
  /// Drops every registration on both clocks but leaves the reference times unchanged.
  /// </summary>
  public static void Initialize()
  {
    MasterTimer.callbacksRT.Clear();
    MasterTimer.intervalDurationsRT.Clear();
    MasterTimer.secondsUntilNextTicksRT.Clear();
    MasterTimer.callbacksSC.Clear();
    MasterTimer.intervalDurationsSC.Clear();
    MasterTimer.secondsUntilNextTicksSC.Clear();
  }

  public static void RegisterCallback(MasterTimer.TickCallback callback, int intervalDurationSeconds, MasterTimer.Mode mode)
  {
    switch (mode)
    {
      case MasterTimer.Mode.Realtime:
        // A callback already on this clock is ignored and keeps its old interval; the same
        // delegate can still be registered once on each clock.
        if (MasterTimer.callbacksRT.Contains(callback))
        {
          Debug.LogWarning("Trying to register an already registered tick callback! Ignoring. (Sam K.)");
          break;
        }
        MasterTimer.callbacksRT.Add(callback);
        MasterTimer.intervalDurationsRT.Add(intervalDurationSeconds);
        // The first tick comes one full interval after registration.
        MasterTimer.secondsUntilNextTicksRT.Add(intervalDurationSeconds);
        break;
      case MasterTimer.Mode.Scaled:
        if (MasterTimer.callbacksSC.Contains(callback))
        {
          Debug.LogWarning("Trying to register an already registered tick callback! Ignoring. (Sam K.)");
          break;
        }
        MasterTimer.callbacksSC.Add(callback);
        MasterTimer.intervalDurationsSC.Add(intervalDurationSeconds);
        MasterTimer.secondsUntilNextTicksSC.Add(intervalDurationSeconds);
        break;
      default:
        Debug.LogError("Unknown master timer mode " + mode + "! (Sam K.)");
        break;
    }
  }

  public static void DeregisterCallback(MasterTimer.TickCallback callback, MasterTimer.Mode mode)
  {
    switch (mode)
    {
      case MasterTimer.Mode.Realtime:
        // Removes the first matching delegate and the same index from all three lists so they stay
        // aligned.
        int realtimeIndex = MasterTimer.callbacksRT.IndexOf(callback);
        if (realtimeIndex < 0)
        {
          Debug.LogWarning("Trying to deregister an already unregistered tick callback! Ignoring. (Sam K.)");
          break;
        }
        MasterTimer.callbacksRT.RemoveAt(realtimeIndex);
        MasterTimer.intervalDurationsRT.RemoveAt(realtimeIndex);
        MasterTimer.secondsUntilNextTicksRT.RemoveAt(realtimeIndex);
        break;
      case MasterTimer.Mode.Scaled:
        int scaledIndex = MasterTimer.callbacksSC.IndexOf(callback);
        if (scaledIndex < 0)
        {
          Debug.LogWarning("Trying to deregister an already unregistered tick callback! Ignoring. (Sam K.)");
          break;
        }
        MasterTimer.callbacksSC.RemoveAt(scaledIndex);
        MasterTimer.intervalDurationsSC.RemoveAt(scaledIndex);
        MasterTimer.secondsUntilNextTicksSC.RemoveAt(scaledIndex);
        break;
      default:
        Debug.LogError("Unknown master timer mode " + mode + "! (Sam K.)");
        break;
    }
  }

  /// <summary>
  /// Receives the whole-interval seconds computed in Update, for example 5 when a 5-second interval
  /// fires once.
  /// </summary>
  public delegate void TickCallback(int secondsSinceLastTick);

  /// <summary>
  /// Realtime follows Time.realtimeSinceStartup; Scaled follows the same clock multiplied by
  /// Time.timeScale.
  /// </summary>
  public enum Mode
  {
    Realtime,
    Scaled,
  }
}
