/*
 * Flies a spawned projectile in a straight line at a fixed speed, either to a fixed point or
 * chasing its target's current position. On arrival, or when a chased target disappears, it
 * enables the attached DamagerAI, which applies the hit and destroys the projectile.
 */
using UnityEngine;

public sealed class ProjectileMoverAI : MonoBehaviour
{
    [Tooltip("The AI module to activate when the entity needs to damage things on arrival.")]
    [SerializeField]
    private DamagerAI DamageAndDespawn;
    
    [SerializeField]
    private float projectileSpeed;
    
    [SerializeField]
    private bool followsTarget;
    
    private BattleState target;
    private Vector3 destination = Vector3.zero;
    
    public bool FollowsTarget { get { return followsTarget; } }
    
    public void Initialize(BattleState target, Vector3 destination)
    {
        this.target = target;
        this.destination = destination;
    }
    
    private void Update()
    {
        if (followsTarget) {
            // A chased target that is gone detonates the projectile where it is instead of
            // continuing to a stale point.
            if (target == null || target.ViewTransform == null) {
                if (DamageAndDespawn != null)
                    DamageAndDespawn.enabled = true;
                return;
            }
        }
        
        // Chasing overrides the destination given to Initialize, which then matters only for
        // non-following projectiles.
        if (followsTarget)
            destination = target.ViewTransform.localPosition;
        
        bool arrived = false;
        
        Vector3 position = transform.localPosition;
        Vector3 desiredDiff = destination - position;
        desiredDiff.Normalize();
        float projectileMoveSpeed = projectileSpeed;
        Vector3 finalPosition = position + projectileMoveSpeed * Time.deltaTime * desiredDiff;
        
        if (!arrived) {
            // Same overshoot rule as MoverAI: a step past the destination, or a zero remainder,
            // snaps to it and counts as arrival.
            bool overshot = Vector3.Dot(desiredDiff, (destination - finalPosition).normalized) <= 0f;
            if (overshot) {
                arrived = true;
                transform.localPosition = destination;
            }
            else {
                transform.localPosition = finalPosition;
            }
        }
        
        if (arrived && DamageAndDespawn != null)
            DamageAndDespawn.enabled = true;
    }
}
