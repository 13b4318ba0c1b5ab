/*
 * Resolves one hit the moment this component is first allowed to run, then deletes its own object;
 * SpawnerAI attaches it disabled and a mover enables it on arrival. For single-target and charge
 * attacks it hits the nearest target, preferring units over buildings; for area attacks it hits
 * everything within DamageRadius. A blocking protector found at the impact point takes the hit
 * instead. Targets and impact positions go into parallel lists, which drive ImpactFx and a single
 * BattleManager.ProcessDamage call.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class DamagerAI : MonoBehaviour
{
    private AIState aiState;
    
    /// <summary>
    /// Target categories copied from the spawning entity's planner. When a flag is false, that
    /// category's lists stay null and it is never searched.
    /// </summary>
    private bool targetOffence;
    private bool targetBuildings;
    
    /// <summary>
    /// Must be called before the component is enabled, because LateUpdate reads aiState without a
    /// null check.
    /// </summary>
    public void Initialize(AIState aiState, bool targetOffence, bool targetBuildings)
    {
        this.aiState = aiState;
        
        this.targetOffence = targetOffence;
        this.targetBuildings = targetBuildings;
    }
    
    /// <summary>
    /// Runs only once: it ends by disabling and destroying itself. It uses localPosition because
    /// targets and impact points are compared in the shared parent's space.
    /// </summary>
    private void LateUpdate()
    {
        int damageAmount = aiState.BattleState.DamageAmount;
        Vector3 localPosition = transform.localPosition;
        
        // Each target list is paired index by index with an impact-position list. Every Add to one
        // must be matched by an Add to the other, or the ImpactFx loops below will read mismatched
        // or out-of-range entries.
        List<BattleState> offensiveTargets = null;
        List<BattleState> buildingTargets = null;
        
        List<Vector3> offenseImpactEffectPositions = null;
        List<Vector3> buildingImpactEffectPositions = null;
        
        if (targetOffence) {
            offensiveTargets = new List<BattleState>();
            offenseImpactEffectPositions = new List<Vector3>();
        }
        
        if (targetBuildings) {
            buildingTargets = new List<BattleState>();
            buildingImpactEffectPositions = new List<Vector3>();
        }
        
        // Any other DamageType value adds no targets, so the object is destroyed without dealing
        // damage.
        switch (aiState.BattleState.DamageType) {
            case DamageType.SingleTarget:
            case DamageType.Charge:
                BattleState closestOffence = null;
                BattleState closestBuilding = null;
                
                BattleManager.FindClosest(
                    localPosition, targetOffence, targetBuildings,
                    aiState.BattleState, ref closestOffence, ref closestBuilding
                );
                
                // A unit takes priority over a building. If both come back non-null, the building
                // is ignored for this hit.
                BattleState closestTarget = null;
                if (closestOffence != null)
                    closestTarget = closestOffence;
                else if (closestBuilding != null)
                    closestTarget = closestBuilding;
                
                if (closestTarget != null) {
                    BattleState blockingProtector = null;
                    
                    Debug.DrawLine(
                        transform.position, transform.parent.position + localPosition,
                        Color.yellow * 0.75f, 1f
                    );
                    
                    // For single-target hits, blocking is tested at the damager's own position,
                    // not at the target, and the query uses the attacker's IsDefensive flag.
                    bool isBlocked = BattleManager.FindClosestBlockingProtectorAt(
                        aiState.IsDefensive, localPosition, ref blockingProtector
                    );
                    
                    // The protector goes into the same category list as the target it shields. So
                    // a protector that blocks a unit hit is counted as an offensive target.
                    if (closestTarget == closestOffence) {
                        if (isBlocked) {
                            offensiveTargets.Add(blockingProtector);
                            Debug.DrawLine(
                                transform.parent.position + localPosition,
                                blockingProtector.ViewTransform.position,
                                Color.white * 0.75f, 1f
                            );
                            
                            if (blockingProtector.ViewTransform != null) {
                                BuildingShieldVisual bsv = blockingProtector.ViewTransform.gameObject
                                    .GetComponent<BuildingShieldVisual>();
                                if (bsv != null)
                                    BlockedByShield(blockingProtector, bsv, localPosition);
                            }
                        }
                        else {
                            offensiveTargets.Add(closestOffence);
                            Debug.DrawLine(
                                transform.position, transform.parent.position + localPosition,
                                Color.red * 0.75f, 1f
                            );
                        }
                        
                        // Added whether or not the hit was redirected, so index i still lines up
                        // with offensiveTargets[i].
                        offenseImpactEffectPositions.Add(localPosition);
                    }
                    else {
                        if (isBlocked) {
                            buildingTargets.Add(blockingProtector);
                            Debug.DrawLine(
                                transform.parent.position + localPosition,
                                blockingProtector.ViewTransform.position,
                                Color.white * 0.75f, 1f
                            );
                            
                            if (blockingProtector.ViewTransform != null) {
                                BuildingShieldVisual bsv = blockingProtector.ViewTransform.gameObject
                                    .GetComponent<BuildingShieldVisual>();
                                if (bsv != null)
                                    BlockedByShield(blockingProtector, bsv, localPosition);
                            }
                        }
                        else {
                            buildingTargets.Add(closestBuilding);
                            Debug.DrawLine(
                                transform.position, transform.parent.position + localPosition,
                                Color.red * 0.75f, 1f
                            );
                        }
                        
                        buildingImpactEffectPositions.Add(localPosition);
                    }
                }
                break;
            
            case DamageType.Area:
                // Allocated only for enabled categories. The foreach loops below use null to skip
                // a category entirely.
                List<BattleState> entitiesInRange = null;
                List<BattleState> buildingsInRange = null;
                
                if (targetOffence)
                    entitiesInRange = new List<BattleState>();
                
                if (targetBuildings)
                    buildingsInRange = new List<BattleState>();
                
                BattleManager.GatherTargetsInRange(
                    localPosition, aiState.BattleState.DamageRadius,
                    entitiesInRange, buildingsInRange
                );
                
                Vector3 impactPoint;
                BattleState blockingProtector1;
                bool isBlocked1;
                
                if (entitiesInRange != null) {
                    foreach (BattleState bs in entitiesInRange) {
                        blockingProtector1 = null;
                        
                        // Each target gets its own impact point, found by projecting the blast
                        // centre onto that target's XZ rectangle. That point is used for the
                        // blocking test, the effect and the shield direction.
                        impactPoint = RangeChecks.ProjectOnRectangleXZ(
                            localPosition, bs.ViewTransform.localPosition, bs.Extents
                        );
                        
                        Debug.DrawLine(
                            transform.position, transform.parent.position + impactPoint,
                            Color.yellow * 0.75f, 1f
                        );
                        
                        isBlocked1 = BattleManager.FindClosestBlockingProtectorAt(
                            aiState.IsDefensive, impactPoint, ref blockingProtector1
                        );
                        
                        if (isBlocked1) {
                            // If one protector blocks several targets in the blast, it is added
                            // once per blocked target. The list can therefore hold duplicates.
                            offensiveTargets.Add(blockingProtector1);
                            Debug.DrawLine(
                                transform.parent.position + impactPoint,
                                blockingProtector1.ViewTransform.position,
                                Color.white * 0.75f, 1f
                            );
                            
                            if (blockingProtector1.ViewTransform != null) {
                                BuildingShieldVisual bsv = blockingProtector1.ViewTransform.gameObject
                                    .GetComponent<BuildingShieldVisual>();
                                if (bsv != null)
                                    BlockedByShield(blockingProtector1, bsv, impactPoint);
                            }
                        }
                        else {
                            offensiveTargets.Add(bs);
                            Debug.DrawLine(
                                transform.position, transform.parent.position + impactPoint,
                                Color.red * 0.75f, 1f
                            );
                        }
                        
                        // Keeps the position list in step with offensiveTargets even when the hit
                        // was redirected to a protector.
                        offenseImpactEffectPositions.Add(impactPoint);
                    }
                }
                
                if (buildingsInRange != null) {
                    foreach (BattleState bb in buildingsInRange) {
                        blockingProtector1 = null;
                        
                        impactPoint = RangeChecks.ProjectOnRectangleXZ(
                            localPosition, bb.ViewTransform.localPosition, bb.Extents
                        );
                        
                        Debug.DrawLine(
                            transform.position, transform.parent.position + impactPoint,
                            Color.yellow * 0.75f, 1f
                        );
                        
                        isBlocked1 = BattleManager.FindClosestBlockingProtectorAt(
                            aiState.IsDefensive, impactPoint, ref blockingProtector1
                        );
                        
                        if (isBlocked1) {
                            buildingTargets.Add(blockingProtector1);
                            Debug.DrawLine(
                                transform.parent.position + impactPoint,
                                blockingProtector1.ViewTransform.position,
                                Color.white * 0.75f, 1f
                            );
                            
                            if (blockingProtector1.ViewTransform != null) {
                                BuildingShieldVisual bsv = blockingProtector1.ViewTransform.gameObject
                                    .GetComponent<BuildingShieldVisual>();
                                if (bsv != null)
                                    BlockedByShield(blockingProtector1, bsv, impactPoint);
                            }
                        }
                        else {
                            buildingTargets.Add(bb);
                            Debug.DrawLine(
                                transform.position, transform.parent.position + impactPoint,
                                Color.red * 0.75f, 1f
                            );
                        }
                        
                        buildingImpactEffectPositions.Add(impactPoint);
                    }
                }
                break;
        }
        
        bool damage = false;
        
        if (offensiveTargets != null) {
            int count = offensiveTargets.Count;
            for (int i = 0; i < count; i++) {
                // The shield flag is taken from the state that actually receives the hit. So a
                // redirected hit shows a shielded effect only if the protector still has
                // ShieldEnergy above zero.
                ImpactFx.Create(
                    transform.parent, offenseImpactEffectPositions[i],
                    offensiveTargets[i].ShieldEnergy > 0, damageAmount
                );
            }
            
            if (offensiveTargets.Count > 0)
                damage = true;
        }
        
        if (buildingTargets != null) {
            int count = buildingTargets.Count;
            for (int i = 0; i < count; i++) {
                ImpactFx.Create(
                    transform.parent, buildingImpactEffectPositions[i],
                    buildingTargets[i].ShieldEnergy > 0, damageAmount
                );
            }
            
            if (buildingTargets.Count > 0)
                damage = true;
        }
        
        // Skipped when neither list gained an entry, for example when no target was in range. The
        // object is still destroyed.
        if (damage)
            BattleManager.ProcessDamage(damageAmount, offensiveTargets, buildingTargets);
        
        // Destroy takes effect only at the end of the frame, and disabling stops any further
        // LateUpdate calls before that.
        enabled = false;
        Destroy(gameObject);
    }
    
    /// <summary>
    /// The shield impact direction points from the protector's centre toward the impact point. For
    /// example, protector at (0,0,0) and impact at (3,0,4) gives (0.6,0,0.8).
    /// </summary>
    private void BlockedByShield(BattleState protector, BuildingShieldVisual shieldVisual, Vector3 localPosition)
    {
        Vector3 impactDirection = localPosition - protector.ViewTransform.localPosition;
        impactDirection.Normalize();
        
        shieldVisual.ShowImpact(impactDirection);
        
        // A Protect replay event is recorded only for hits that carry damage. The visual impact is
        // shown either way.
        if (aiState.BattleState.DamageAmount > 0) {
            ushort directionID = SpaceQuantizer.QuantizeDirection(impactDirection);
            BattleManager.RecordEvent(protector, ReplayEventType.Protect, directionID);
        }
    }
}
