/*
 * Plays back a recorded building during a battle replay. Initialize subscribes handlers to a
 * ReplayTrackPlayer's events, and each handler turns one recorded event into something visible.
 * Aim events store start and stop rotations that Update slerps over the given duration. Attack
 * events instantiate projectiles toward the target track, hack events toggle pooled beams per
 * target, and hull and shield events apply the drop in value to the building's BattleState.
 * Deinitialize undoes the subscriptions, returns any active beams to their cache and clears the
 * references.
 */
using System.Collections.Generic;

using UnityEngine;

public sealed class ReplayBuilding : MonoBehaviour
{
    Building building;
    ReplayTrackPlayer player;

    #region Aimer

    Transform pitch;
    /// <summary>
    /// Length in seconds of the aim in progress; a value above zero is what makes Update animate,
    /// and zero means idle.
    /// </summary>
    float aimDuration = 0.0f;

    Quaternion aimStartPitchRotation = Quaternion.identity;
    Quaternion aimStopPitchRotation = Quaternion.identity;

    Transform yaw;
    Quaternion aimStartYawRotation = Quaternion.identity;
    Quaternion aimStopYawRotation = Quaternion.identity;

    /// <summary>
    /// Seconds elapsed since the current aim began, compared against aimDuration in Update.
    /// </summary>
    float aimProgress = 0.0f;

    #endregion

    #region Spawner

    GameObject spawnPrefab;
    Transform[] spawnPositions;
    /// <summary>
    /// Next entry of spawnPositions to fire from when cycleSpawns is true; wraps back to 0 after
    /// the last entry.
    /// </summary>
    int spawnIndex = 0;

    bool cycleSpawns = true;

    #endregion

    #region Hacker

    Transform effectPosition;
    /// <summary>
    /// Active beams keyed by target track index; created only when a hacker is given, so it stays
    /// null otherwise.
    /// </summary>
    Dictionary<ushort, HackerBeam> hackerBeams;

    #endregion

    #region Protector

    BuildingShieldVisual shieldVisual;

    #endregion

    /// <summary>
    /// Aim, attack and hack handlers are subscribed only when the matching AI component is passed,
    /// while despawn, hull, shield and protect handlers are always subscribed. The shield visual is
    /// looked up on this GameObject and may be null.
    /// </summary>
    public void Initialize(Building building, ReplayTrackPlayer player,
        AimerAI aimer, SpawnerAI spawner, HackerAI hacker)
    {
        this.building = building;
        this.player = player;

        if (aimer)
        {
            this.pitch = aimer.PitchTransform;
            this.yaw = aimer.YawTransform;
            this.player.OnAim += this.AimHandler;
        }

        if (spawner)
        {
            this.spawnPrefab = spawner.SpawnPrefab;
            this.spawnPositions = spawner.SpawnPositions;
            this.spawnIndex = 0;
            this.cycleSpawns = spawner.CycleSpawns;
            this.player.OnAttack += this.AttackHandler;
        }

        if (hacker)
        {
            this.effectPosition = hacker.EffectPosition;
            this.hackerBeams = new Dictionary<ushort, HackerBeam>(9);
            this.player.OnHack += this.HackHandler;
        }

        this.shieldVisual = this.GetComponent<BuildingShieldVisual>();

        this.player.OnDespawn += this.DespawnHandler;

        this.player.OnHull += this.HullHandler;
        this.player.OnShield += this.ShieldHandler;

        this.player.OnProtect += this.ProtectHandler;

        return;
    }

    /// <summary>
    /// Must follow Initialize, since it dereferences player. It unsubscribes every handler,
    /// including ones Initialize skipped; removing a delegate that was never added leaves a C#
    /// event unchanged. Beams go back to the cache before the dictionary is cleared so no pooled
    /// beam is left active.
    /// </summary>
    public void Deinitialize()
    {
        this.player.OnDespawn -= this.DespawnHandler;

        this.player.OnAim -= this.AimHandler;
        this.player.OnAttack -= this.AttackHandler;
        this.player.OnHull -= this.HullHandler;
        this.player.OnShield -= this.ShieldHandler;
        this.player.OnHack -= this.HackHandler;

        this.player.OnProtect -= this.ProtectHandler;

        this.building = null;
        this.player = null;
        this.pitch = null;
        this.yaw = null;
        this.spawnPrefab = null;
        this.spawnPositions = null;
        if (this.hackerBeams != null)
        {
            foreach (HackerBeam hackerBeam in this.hackerBeams.Values)
                HackerBeam.ReturnToCache(hackerBeam);
            this.hackerBeams.Clear();
        }
        this.hackerBeams = null;

        return;
    }

    void DespawnHandler()
    {
        BattleReplay.DestroyPlaybackBuilding(this.building);

        return;
    }

    void AimHandler(float duration, float stopPitch, float stopYaw)
    {
        // A new aim arriving mid-rotation first snaps both transforms to the previous stop
        // rotations, so the new aim starts from where the previous one would have ended rather
        // than from an intermediate angle.
        if (this.aimDuration > 0.0f)
        {
            Debug.LogWarning("An aim replay event is being issued for " + this.name +
                " while a previous aim event is still being processed! Snapping to previous stop orientations. (Sam T.)");
            if (this.pitch != null) this.pitch.localRotation = this.aimStopPitchRotation;
            if (this.yaw != null) this.yaw.localRotation = this.aimStopYawRotation;
            this.aimDuration = 0.0f;
        }

        this.aimProgress = 0.0f;

        // Rotate pitch.
        if (this.pitch != null)
        {
            this.aimStartPitchRotation = this.pitch.localRotation;
            // Stop angles are local Euler angles in degrees, pitch around X only and yaw around Y
            // only; the start rotations are the current local rotations.
            this.aimStopPitchRotation = Quaternion.Euler(stopPitch, 0.0f, 0.0f);
            // aimDuration is set only when a pitch or yaw transform exists, so with neither,
            // Update does nothing for this event.
            this.aimDuration = duration;
        }

        // Rotate yaw.
        if (this.yaw != null)
        {
            this.aimStartYawRotation = this.yaw.localRotation;
            this.aimStopYawRotation = Quaternion.Euler(0.0f, stopYaw, 0.0f);
            this.aimDuration = duration;
        }

        return;
    }

    void AttackHandler(ushort targetTrackIndex)
    {
        var target = BattleReplay.FetchBattleStateWithTrackIndex(targetTrackIndex);
        // Attacks on a missing target, or one whose view transform is gone, are logged and dropped
        // without firing.
        if ((target == null) || !target.ViewTransform)
        {
            Debug.LogWarning("An attack replay event is being issued for " + this.name +
                ", but its target track index " + targetTrackIndex + " is invalid! Ignoring. (Sam T.)");
            return;
        }

        // Configure the spawn direction to be relative to the building.
        var direction = RangeChecks.ProjectPointOnBox(
            target.ViewTransform, (0.8f * target.Extents), Vector3.zero, this.transform.position);
        // The point from RangeChecks.ProjectPointOnBox, built from the target's view transform,
        // 80% of its extents and this building's position, is converted into the local space of
        // this building's parent, the same parent the projectiles are placed under.
        direction = this.transform.parent.InverseTransformPoint(direction);

        // Spawn all bullets at once.
        if (this.cycleSpawns == false)
        {
            GameObject newGO;
            ProjectileMoverAI newBulletAI;
            ArcMoverAI newBulletArcMover;
            DamagerAI newBulletDamager;
            AIState newBulletState;
            foreach (Transform spawnPosition in this.spawnPositions)
            {
                // Create the new object that will be fired.
                newGO = Instantiate(this.spawnPrefab) as GameObject;
                newGO.transform.parent = this.transform.parent;
                newGO.transform.position = spawnPosition.position;
                newGO.transform.rotation = spawnPosition.rotation;

                newBulletAI = newGO.GetComponent<ProjectileMoverAI>();
                newBulletArcMover = newGO.GetComponent<ArcMoverAI>();
                newBulletDamager = newGO.GetComponent<DamagerAI>();
                // Each projectile gets its own AIState built from the building's BattleState, with
                // Target set to the attacked track.
                newBulletState = new AIState(this.building.BattleState, false);
                newBulletState.Target = target;

                // A ProjectileMoverAI takes precedence; an ArcMoverAI is used only when the prefab
                // has no ProjectileMoverAI, and it receives only the point, not the target.
                if (newBulletAI != null)
                {
                    newBulletAI.Initialize(target, direction);
                    newBulletAI.enabled = true;
                }
                else if (newBulletArcMover != null)
                {
                    newBulletArcMover.Initialize(direction);
                    newBulletArcMover.enabled = true;
                }
                if (newBulletDamager != null)
                {
                    newBulletDamager.Initialize(newBulletState, false, true);
                    // The damager is initialized with the projectile's state but left disabled.
                    newBulletDamager.enabled = false;
                }
            }
        }

        // Spawn only the next bullet in cycle.
        else
        {
            // Fires from one position per attack; with three positions, successive attacks use
            // indices 0, 1, 2, 0 and so on.
            var spawnPosition = this.spawnPositions[this.spawnIndex];

            // Create the new object that will be fired.
            GameObject newGO = Instantiate(this.spawnPrefab) as GameObject;
            newGO.transform.parent = this.transform.parent;
            newGO.transform.position = spawnPosition.position;
            newGO.transform.rotation = spawnPosition.rotation;

            var newBulletAI = newGO.GetComponent<ProjectileMoverAI>();
            var newBulletArcMover = newGO.GetComponent<ArcMoverAI>();
            var newBulletDamager = newGO.GetComponent<DamagerAI>();
            var newBulletState = new AIState(this.building.BattleState, false);
            newBulletState.Target = target;

            if (newBulletAI != null)
            {
                newBulletAI.Initialize(target, direction);
                newBulletAI.enabled = true;
            }
            else if (newBulletArcMover != null)
            {
                newBulletArcMover.Initialize(direction);
                newBulletArcMover.enabled = true;
            }
            if (newBulletDamager != null)
            {
                newBulletDamager.Initialize(newBulletState, false, true);
                newBulletDamager.enabled = false;
            }

            // Configure the next spawn position/orientation.
            this.spawnIndex++;
            if (this.spawnIndex >= this.spawnPositions.Length)
                this.spawnIndex = 0;
        }

        return;
    }

    void HullHandler(ushort healthValue)
    {
        var state = this.building.BattleState;
        // The event carries the new absolute hull value, so the damage is the drop from the
        // current value: hull 100 and an event of 70 give DealDamage(30).
        int hullDifference = state.HullStrength - healthValue;

        // A rise gives a negative difference; it is logged and still passed to DealDamage.
        if (hullDifference < 0)
        {
            Debug.LogWarning("Whoops, entity #" + state.ReplayTrackIndex + " (" + this.name +
                ") has negative hull difference: " + hullDifference + " (" +
                state.HullStrength + " -> " + healthValue + ") in tick " + ReplayManager.TickCount + "!");
        }

        state.DealDamage(hullDifference);
        // Healthbars are refreshed after every change so the display tracks the replayed value.
        Healthbar.UpdateBattleHealthbars();
    }

    void ShieldHandler(ushort healthValue)
    {
        var state = this.building.BattleState;
        // Same scheme as HullHandler but measured against ShieldEnergy; the difference also goes
        // through DealDamage.
        int shieldDifference = state.ShieldEnergy - healthValue;

        if (shieldDifference < 0)
        {
            Debug.LogWarning("Whoops, entity #" + state.ReplayTrackIndex + " (" + this.name +
                ") has negative shield difference: " + shieldDifference + " (" +
                state.ShieldEnergy + " -> " + healthValue + ") in tick " + ReplayManager.TickCount + "!");
        }

        state.DealDamage(shieldDifference);
        Healthbar.UpdateBattleHealthbars();
    }

    void HackHandler(ushort targetTrackIndex)
    {
        BattleState target = BattleReplay.FetchBattleStateWithTrackIndex(targetTrackIndex);
        if (target == null)
        {
            Debug.LogWarning("An hack replay event is being issued for " + this.name +
                ", but its target track index " + targetTrackIndex + " is invalid! Ignoring. (Sam T.)");
            return;
        }

        // Hack events toggle: the first event for a track index starts a beam from effectPosition
        // to the target, and the next event for the same index returns that beam to the cache and
        // forgets it.
        if (this.hackerBeams.ContainsKey(targetTrackIndex))
        {
            var hackerBeam = this.hackerBeams[targetTrackIndex];
            HackerBeam.ReturnToCache(hackerBeam);
            this.hackerBeams.Remove(targetTrackIndex);
        }
        else if (target.ViewTransform)
        {
            var hackerBeam = HackerBeam.FetchFromCache(this.effectPosition, target.ViewTransform);
            this.hackerBeams.Add(targetTrackIndex, hackerBeam);
        }
        else
        {
            // Reached only when starting a beam for a target that has no view transform to attach
            // to.
            Debug.LogWarning("Could not handle a hack replay even for " + this.name +
                ", because its target track index was invalid! Ignoring. (Sam T.)");
            return;
        }

        return;
    }

    void ProtectHandler(Vector3 direction)
    {
        // Buildings without a BuildingShieldVisual ignore protect events.
        if (this.shieldVisual != null) this.shieldVisual.ShowImpact(direction);
        return;
    }

    void Update()
    {
        if (0.0f < aimDuration)
        {
            aimProgress += Time.deltaTime;

            // Aiming is finished; snap to stop rotation.
            if (aimProgress >= aimDuration)
            {
                // Finishing clears both timers and sets the exact stop rotations, so the final
                // pose does not depend on frame timing.
                aimDuration = 0.0f;
                aimProgress = 0.0f;

                // Snap to bearing.
                if (this.pitch != null) this.pitch.localRotation = this.aimStopPitchRotation;
                if (this.yaw != null) this.yaw.localRotation = this.aimStopYawRotation;
            }
            // Aiming not finished; lerp to stop rotation.
            else
            {
                // Fraction of the aim elapsed: with a 0.5 s aim, 0.2 s in gives 0.4, so each
                // transform is 40% of the way along the slerp from its start rotation.
                float percentDone = Mathf.Clamp01(aimProgress / aimDuration);
                if (this.pitch != null)
                    this.pitch.localRotation = Quaternion.Slerp(this.aimStartPitchRotation, aimStopPitchRotation, percentDone);
                if (this.yaw != null)
                    this.yaw.localRotation = Quaternion.Slerp(this.aimStartYawRotation, aimStopYawRotation, percentDone);
            }
        }

        return;
    }
}
