/*
 * Plays back a recorded battle track on one unit by reacting to events from a ReplayTrackPlayer
 * instead of running live AI. Initialize subscribes the handlers and copies the aim and spawn
 * settings from the given AimerAI and SpawnerAI, and Deinitialize removes the same subscriptions
 * and drops the references. Move and aim events only record a start, a target and a duration,
 * which Update then interpolates frame by frame. Attack events fire projectiles, and hull and
 * shield events turn absolute values into damage amounts.
 */
using UnityEngine;

// Designed to fake the behavior of:
//  - Unit.cs
//  - MoverAI.cs
//  - AimerAI.cs
//  - SpawnerAI.cs
public sealed class ReplayUnit : MonoBehaviour
{
    Unit unit;
    ReplayTrackPlayer player;

    Vector3 startMovePosition = Vector3.zero;
    Vector3 stopMovePosition = Vector3.zero;
    /// <summary>
    /// A positive moveDuration marks a move in progress; it is set back to 0 when the move finishes
    /// or is cut short by a new one.
    /// </summary>
    float moveDuration = 0.0f;
    float moveProgress = 0.0f;

    #region Aimer

    /// <summary>
    /// Follows the same rule as moveDuration, for the yaw turn.
    /// </summary>
    float aimDuration = 0.0f;

    Transform yaw;
    Quaternion aimStartYawRotation = Quaternion.identity;
    Quaternion aimStopYawRotation = Quaternion.identity;

    float aimProgress = 0.0f;

    #endregion

    #region Spawner

    GameObject spawnPrefab;
    Transform[] spawnPositions;
    /// <summary>
    /// Next spawn position used when cycleSpawns is set; it wraps back to 0 after the last
    /// position.
    /// </summary>
    int spawnIndex = 0;

    bool cycleSpawns = true;

    #endregion

    public void Initialize(Unit unit, ReplayTrackPlayer player,
        AimerAI aimer, SpawnerAI spawner)
    {
        this.unit = unit;
        this.player = player;

        // Without an aimer, yaw stays null and aim events turn nothing; without a spawner, the
        // spawn fields keep their defaults.
        if (aimer)
        {
            this.yaw = aimer.YawTransform;
        }

        if (spawner)
        {
            this.spawnPrefab = spawner.SpawnPrefab;
            this.spawnPositions = spawner.SpawnPositions;
            this.spawnIndex = 0;
            this.cycleSpawns = spawner.CycleSpawns;
        }

        // Each call adds another subscription to the player's events, so calls to Initialize are
        // paired with Deinitialize.
        this.player.OnSpawn += this.SpawnHandler;
        this.player.OnDespawn += this.DespawnHandler;

        this.player.OnMove += this.MoveHandler;

        this.player.OnAim += this.AimHandler;
        this.player.OnAttack += this.AttackHandler;

        this.player.OnHull += this.HullHandler;
        this.player.OnShield += this.ShieldHandler;

        return;
    }

    public void Deinitialize()
    {
        this.player.OnSpawn -= this.SpawnHandler;
        this.player.OnDespawn -= this.DespawnHandler;

        this.player.OnMove -= this.MoveHandler;

        this.player.OnAim -= this.AimHandler;
        this.player.OnAttack -= this.AttackHandler;

        this.player.OnHull -= this.HullHandler;
        this.player.OnShield -= this.ShieldHandler;

        this.unit = null;
        this.player = null;
        this.yaw = null;
        this.spawnPrefab = null;
        this.spawnPositions = null;

        return;
    }

    void SpawnHandler()
    {
        BattleReplay.CreatePlaybackUnit(this.unit);

        return;
    }

    void DespawnHandler()
    {
        BattleReplay.DestroyPlaybackUnit(this.unit);

        return;
    }

    /// <summary>
    /// If the previous move has not finished, the unit first jumps to that move's stop position, so
    /// the new move starts where the old one would have ended.
    /// </summary>
    void MoveHandler(float duration, Vector3 stopPosition)
    {
        // Snap to exact position if it's mid-lerp!
        if (this.moveDuration > 0.0f)
        {
            Debug.LogWarning("A move replay event is being issued for " + this.name +
                " while a previous move event is still being processed! Snapping to previous stop position. (Sam T.)");
            this.transform.localPosition = this.stopMovePosition;
            this.moveDuration = 0.0f;
        }

        this.moveProgress = 0.0f;

        // Only the horizontal position is replayed, and the height stays at the current local y. A
        // duration of 0 or less leaves the move inactive, so Update does not apply the stop
        // position.
        stopPosition.y = this.transform.localPosition.y;
        this.startMovePosition = this.transform.localPosition;
        this.stopMovePosition = stopPosition;
        this.moveDuration = duration;

        return;
    }

    void AimHandler(float duration, float stopPitch, float stopYaw)
    {
        // Snap to exact aim if it's mid-lerp!
        if (this.aimDuration > 0.0f)
        {
            Debug.LogWarning("An aim replay event is being issued for " + this.name +
                " while a previous aim event is still being processed! Snapping to previous stop orientations. (Sam T.)");
            if (this.yaw != null) this.yaw.localRotation = this.aimStopYawRotation;
            this.aimDuration = 0.0f;
        }

        this.aimProgress = 0.0f;

        // Only yaw is applied; with no yaw transform, aimDuration stays 0 and the event has no
        // effect.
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
        // An unknown track index, or a target without a view transform, is logged and skipped.
        if ((target == null) || !target.ViewTransform)
        {
            Debug.LogWarning("An attack replay event is being issued for " + this.name +
                ", but its target track index " + targetTrackIndex + " is invalid! Ignoring. (Sam T.)");
            return;
        }

        // Configure the spawn direction to be relative to the unit.
        var direction = RangeChecks.ProjectPointOnBox(
            target.ViewTransform, (0.8f * target.Extents), Vector3.zero, this.transform.position);
        // The point comes from RangeChecks.ProjectPointOnBox using 0.8 times the target's extents
        // and this unit's world position. It is converted into the local space of this unit's
        // parent, which is also the parent given to each new projectile.
        direction = this.transform.parent.InverseTransformPoint(direction);

        // Spawn all bullets at once.
        if (this.cycleSpawns == false)
        {
            GameObject newGO;
            ProjectileMoverAI newBulletAI;
            ArcMoverAI newBulletArcMover;
            DamagerAI newBulletDamager;
            AIState newBulletState;
            // Fires one projectile from every spawn position, all with the same target and
            // direction.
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
                // Each projectile gets its own AIState built from this unit's battle state and
                // aimed at the target.
                newBulletState = new AIState(this.unit.BattleState, false);
                newBulletState.Target = target;

                // A ProjectileMoverAI takes precedence; an ArcMoverAI is used only when the prefab
                // has no ProjectileMoverAI.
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
                // The damager is initialized but left disabled.
                if (newBulletDamager != null)
                {
                    newBulletDamager.Initialize(newBulletState, false, true);
                    newBulletDamager.enabled = false;
                }
            }
        }

        // Spawn only the next bullet in cycle.
        else
        {
            // Fires one projectile per attack, so with three spawn positions successive attacks
            // use indices 0, 1, 2, 0 and so on.
            var spawnPosition = this.spawnPositions[this.spawnIndex];

            // Create the new object that will be fired.
            GameObject newGO = Instantiate(this.spawnPrefab) as GameObject;
            newGO.transform.parent = this.transform.parent;
            newGO.transform.position = spawnPosition.position;
            newGO.transform.rotation = spawnPosition.rotation;

            var newBulletAI = newGO.GetComponent<ProjectileMoverAI>();
            var newBulletArcMover = newGO.GetComponent<ArcMoverAI>();
            var newBulletDamager = newGO.GetComponent<DamagerAI>();
            var newBulletState = new AIState(this.unit.BattleState, false);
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
        var state = this.unit.BattleState;
        // Hull events carry the new absolute value, and the drop since the last value is passed on
        // as damage. For example, hull 100 and value 80 give DealDamage(20).
        int hullDifference = state.HullStrength - healthValue;

        // A rise gives a negative difference, which is logged and still passed to DealDamage.
        if (hullDifference < 0)
        {
            Debug.LogWarning("Whoops, entity #" + state.ReplayTrackIndex + " (" + this.name +
                ") has negative hull difference: " + hullDifference + " (" +
                state.HullStrength + " -> " + healthValue + ") in tick " + ReplayManager.TickCount + "! (Sam T.)");
        }

        state.DealDamage(hullDifference);
        Healthbar.UpdateBattleHealthbars();
    }

    void ShieldHandler(ushort healthValue)
    {
        var state = this.unit.BattleState;
        // Uses the same conversion as HullHandler, measured against ShieldEnergy. Shield 50 and
        // value 30 give DealDamage(20), and a negative result is still passed on.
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

    void Update()
    {
        if (0.0f < this.moveDuration)
        {
            // Progress is counted in seconds of frame time, so a 2-second move at 0.5 seconds of
            // progress is placed 25% of the way from start to stop.
            this.moveProgress += Time.deltaTime;

            // Movement is finished; snap to stop position.
            if (this.moveProgress >= this.moveDuration)
            {
                // Clearing the duration marks the move done, and the unit is set exactly on the
                // stop position even when the last frame overshoots the duration.
                this.moveDuration = 0.0f;
                this.moveProgress = 0.0f;

                // Snap to position.
                this.transform.localPosition = this.stopMovePosition;
            }
            // Movement not finished; lerp to stop position.
            else
            {
                float percentDone = Mathf.Clamp01(this.moveProgress / this.moveDuration);
                this.transform.localPosition = Vector3.Lerp(
                    this.startMovePosition, this.stopMovePosition, percentDone);
            }
        }

        // Aim uses the same timing as the move, with Slerp between the start and stop yaw
        // rotations.
        if (0.0f < this.aimDuration)
        {
            this.aimProgress += Time.deltaTime;

            // Aiming is finished; snap to stop rotation.
            if (this.aimProgress >= this.aimDuration)
            {
                this.aimDuration = 0.0f;
                this.aimProgress = 0.0f;

                // Snap to bearing.
                if (this.yaw != null) this.yaw.localRotation = this.aimStopYawRotation;
            }
            // Aiming not finished; lerp to stop rotation.
            else if (this.yaw != null)
            {
                float percentDone = Mathf.Clamp01(this.aimProgress / this.aimDuration);
                this.yaw.localRotation = Quaternion.Slerp(
                    this.aimStartYawRotation, this.aimStopYawRotation, percentDone);
            }
        }

        return;
    }
}
