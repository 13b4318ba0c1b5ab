/*
 * Walks an entity toward the target that PlannerAI placed in aiState.Target, stopping at the point
 * RangeChecks gives for the entity's Range. The two components hand control back and forth: the
 * planner disables itself after choosing a target, and this component re-enables it on arrival or
 * when the target is lost. Starts, stops and target switches are recorded as Move replay events
 * with quantized positions.
 */
using UnityEngine;

public sealed class MoverAI : MonoBehaviour
{
    /// <summary>
    /// Target extents are scaled by this before the destination is computed; a half-width of 2
    /// becomes 1.98.
    /// </summary>
    private const float MoveRangeFactor = 0.99f;
    
    [Tooltip("The AI module to activate when the entity needs to plan.")]
    [SerializeField]
    private PlannerAI plannerAI;
    
    private AIState aiState;
    private BattleState currentTarget;
    
    public void Initialize(AIState aiState)
    {
        this.aiState = aiState;
    }
    
    public void Deinitialize()
    {
        // Records the final position so the replay ends this movement where it actually stopped.
        if (aiState.IsMoving) {
            Debug.Log(name + " was deinitialized, so it stops moving.");
            RecordMoveEvent();
        }
    }
    
    private void Update()
    {
        bool isMoving = aiState.IsMoving;
        bool hasArrived = aiState.HasArrived;
        bool hasTarget = aiState.Target != null;
        bool targetAlive = hasTarget && aiState.Target.ViewTransform != null;
        
        // Idle with nothing assigned: the planner is still choosing, so do nothing.
        if (!isMoving && !hasArrived && !hasTarget)
            return;
        
        if (isMoving || hasArrived) {
            // Target cleared or its view destroyed mid-move or after arrival: stop, reset all
            // movement state and hand back to the planner.
            if (!hasTarget || !targetAlive) {
                if (isMoving)
                    RecordMoveEvent();
                
                plannerAI.enabled = true;
                aiState.Target = null;
                aiState.IsMoving = false;
                aiState.HasArrived = false;
                currentTarget = null;
                return;
            }
        }
        
        // A new target closes the current movement segment and opens another at the same position.
        if (aiState.Target != currentTarget) {
            if (isMoving)
                RecordMoveEvent();
            
            currentTarget = aiState.Target;
            
            if (targetAlive) {
                RecordMoveEvent();
                aiState.IsMoving = true;
            }
            else {
                plannerAI.enabled = true;
                aiState.Target = null;
                aiState.IsMoving = false;
                aiState.HasArrived = false;
                currentTarget = null;
                return;
            }
        }
        
        Vector3 position = transform.localPosition;
        
        float rangeRadius = aiState.BattleState.Range;
        // Destination is recomputed every frame, so a moving target is followed.
        Vector3 destination = RangeChecks.ClosestPointToRectangleXZ(
            rangeRadius, position, currentTarget.ViewTransform.localPosition,
            currentTarget.Extents * MoveRangeFactor
        );
        
        bool arrived = false;
        Vector3 desiredDiff = destination - position;
        desiredDiff.Normalize();
        float moveSpeed = aiState.BattleState.MoveSpeed * aiState.BattleState.SpeedFactor;
        Vector3 finalPosition = position + moveSpeed * Time.deltaTime * desiredDiff;
        
        if (!arrived) {
            // Overshoot test: if the step passes the destination, the remaining direction flips
            // and the dot product goes negative. Example: from x=0 toward x=1 with a step of 1.5,
            // the remainder −0.5 gives a dot of −1, so the position snaps to 1. Landing exactly on
            // the destination, or starting on it, gives a zero vector and a dot of 0, which also
            // counts as arrived.
            bool overshot = Vector3.Dot(desiredDiff, (destination - finalPosition).normalized) <= 0f;
            if (overshot) {
                arrived = true;
                transform.localPosition = destination;
            }
            else {
                transform.localPosition = finalPosition;
            }
        }
        
        // Arrival re-enables the planner every frame the entity stays arrived. The Move event is
        // recorded only once, while IsMoving is still true.
        if (arrived) {
            if (plannerAI != null) {
                plannerAI.enabled = true;
            }
            
            if (aiState.IsMoving) {
                RecordMoveEvent();
                aiState.IsMoving = false;
            }
        }
        
        aiState.HasArrived = arrived;
    }
    
    /// <summary>
    /// Only a quantized ushort of the position goes into the replay, so replayed positions are
    /// approximate.
    /// </summary>
    private void RecordMoveEvent()
    {
        ushort squashedPosition = SpaceQuantizer.QuantizePosition(transform.localPosition);
        BattleManager.RecordEvent(aiState.BattleState, ReplayEventType.Move, squashedPosition);
    }
}
