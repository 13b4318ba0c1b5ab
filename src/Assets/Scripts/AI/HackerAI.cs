/*
 * Slows battle targets within this hacker's range and draws a beam to each target it holds.
 * Initialize must run before Update, which uses the state and factor it sets. Each frame, Update
 * releases its targets, regathers those in range, claims unowned ones or ones under a weaker slow,
 * then drops beams for targets it lost. A Hack replay event is recorded for each beam added or
 * removed, and Deinitialize releases everything and returns the beams to the cache.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class HackerAI : MonoBehaviour
{
    [SerializeField]
    private Transform effectPosition;
    
    private BattleState hackerState;
    private float speedFactor = 1f;
    
    private List<BattleState> hacked = new List<BattleState>(9);
    private Dictionary<BattleState, HackerBeam> hackerBeams = new Dictionary<BattleState, HackerBeam>(9);
    
    public Transform EffectPosition { get { return effectPosition; } }
    
    public void Initialize(AIState aiState)
    {
        hackerState = aiState.BattleState;
        // More damage gives a weaker slow: DamageAmount 30 gives (100 - 30) * 0.01 = 0.7, and
        // damage of 100 or more clamps to 0.
        speedFactor = Mathf.Clamp01((100 - hackerState.DamageAmount) * 0.01f);
    }
    
    public void Deinitialize()
    {
        foreach (BattleState bs in hacked) {
            if (bs.HackedBy == hackerState) {
                bs.HackedBy = null;
                bs.SpeedFactor = 1f;
            }
            
            if (hackerBeams.ContainsKey(bs))
                BattleManager.RecordEvent(hackerState, ReplayEventType.Hack, bs.ReplayTrackIndex);
        }
        
        hacked.Clear();
        
        foreach (HackerBeam hb in hackerBeams.Values)
            HackerBeam.ReturnToCache(hb);
        
        hackerBeams.Clear();
    }
    
    private void Update()
    {
        foreach (BattleState bs in hacked) {
            if (bs.HackedBy == hackerState) {
                bs.HackedBy = null;
                bs.SpeedFactor = 1f;
            }
        }
        
        Vector3 position = transform.localPosition;
        BattleManager.GatherTargetsInRange(position, hackerState.Range, hacked, null);
        
        foreach (BattleState bs in hacked) {
            // A smaller factor is a stronger slow, so this hacker takes a target from another only
            // when its own factor is lower; on a tie, the other hacker keeps the target.
            if (bs.HackedBy == null || bs.SpeedFactor > speedFactor) {
                bs.SpeedFactor = speedFactor;
                bs.HackedBy = hackerState;
                
                if (!hackerBeams.ContainsKey(bs)) {
                    hackerBeams[bs] = HackerBeam.FetchFromCache(effectPosition, bs.ViewTransform);
                    BattleManager.RecordEvent(hackerState, ReplayEventType.Hack, bs.ReplayTrackIndex);
                }
            }
        }
        
        // Keys are copied first because removing entries from the dictionary while enumerating it
        // would throw.
        BattleState[] hackedBefore = new BattleState[hackerBeams.Keys.Count];
        hackerBeams.Keys.CopyTo(hackedBefore, 0);
        HackerBeam hackerBeam;
        
        foreach (BattleState bs in hackedBefore) {
            if (bs.HackedBy != hackerState) {
                hackerBeam = hackerBeams[bs];
                hackerBeams.Remove(bs);
                HackerBeam.ReturnToCache(hackerBeam);
                BattleManager.RecordEvent(hackerState, ReplayEventType.Hack, bs.ReplayTrackIndex);
            }
        }
    }
}
