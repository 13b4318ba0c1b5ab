/*
 * Chooses what an entity should attack and hands it over by writing aiState.Target and disabling
 * itself; MoverAI or SpawnerAI then act on that target. A blocking protector stored in aiState by
 * other code takes precedence and is consumed on read. Otherwise the nearest enabled unit, or
 * failing that the nearest building, is picked. Range checks decide whether the handover needs a
 * mover; the rectangle drawing is debug output only.
 */
using UnityEngine;

public sealed class PlannerAI : MonoBehaviour
{
    [SerializeField]
    [Tooltip("The AI module to activate when the entity needs to move.")]
    private MoverAI moverAI;
    
    [SerializeField]
    private bool targetOffensiveUnits;
    
    [SerializeField]
    private bool targetBuildings;
    
    private AIState aiState;
    
    /// <summary>
    /// Read by SpawnerAI so projectiles it spawns hit the same categories this planner targets.
    /// </summary>
    public bool TargetOffence { get { return targetOffensiveUnits; } }
    public bool TargetBuildings { get { return targetBuildings; } }
    
    public void Initialize(AIState aiState)
    {
        this.aiState = aiState;
    }
    
    private void Update()
    {
        // Cleared at once, so a blocking protector is acted on for one planning pass only.
        BattleState protector = aiState.BlockingProtector;
        aiState.BlockingProtector = null;
        
        bool hasNoBlockingProtector = protector == null;
        
        if (hasNoBlockingProtector) {
            BattleState closestOffence = null;
            BattleState closestBuilding = null;
            
            BattleManager.FindClosest(
                transform.localPosition, targetOffensiveUnits, targetBuildings,
                aiState.BattleState, ref closestOffence, ref closestBuilding
            );
            
            // Units win over buildings. With both categories disabled, both stay null and the
            // method returns below.
            if (closestOffence != null)
                protector = closestOffence;
            else
                protector = closestBuilding;
        }
        
        if (protector == null || protector.ViewTransform == null)
            return;
        
        float range = aiState.BattleState.Range;
        Vector3 position = protector.ViewTransform.localPosition;
        Vector3 extents = protector.Extents;
        Color color;
        // Debug colour only: cyan for defensive entities, magenta otherwise, at half alpha.
        if (aiState.IsDefensive)
            color = Color.cyan;
        else
            color = Color.magenta;
        
        color.a = 0.5f;
        
        if (hasNoBlockingProtector) {
            // A radius of 0 gives the nearest point on the target's rectangle, so distance is
            // measured edge to position rather than centre to position.
            Vector3 closestPoint = RangeChecks.ClosestPointToRectangleXZ(
                0f, transform.localPosition, position, extents
            );
            
            float distance = Vector3.Distance(transform.localPosition, closestPoint);
            
            // Out of range with no mover: the planner stays enabled and repeats this check next
            // frame.
            if (distance > range) {
                if (moverAI != null) {
                    enabled = false;
                    aiState.Target = protector;
                }
            }
            else {
                enabled = false;
                aiState.Target = protector;
                DebugDrawRectangle(protector.ViewTransform.position, extents, color);
            }
        }
        else {
            // Protectors use centre distance minus the protector's own Range, floored at 0.
            // Example: 10 units from the centre with protector Range 6 gives 4, which is within an
            // attack range of 5.
            Vector3 diff = transform.localPosition - position;
            float distance = Mathf.Max(diff.magnitude - protector.Range, 0f);
            
            if (distance > range) {
                if (moverAI != null) {
                    enabled = false;
                    aiState.Target = protector;
                    
                    Debug.Log(
                        gameObject.name + " moves towards protector " + protector.ViewTransform.gameObject.name + 
                        " at distance " + distance + " with range " + range + "."
                    );
                }
            }
            else {
                enabled = false;
                aiState.Target = protector;
                DebugDrawRectangle(protector.ViewTransform.position, extents, color);
                
                Debug.Log(gameObject.name + " aims at protector " + protector.ViewTransform.gameObject.name + ".");
            }
        }
    }
    
    /// <summary>
    /// Outlines the target's XZ footprint at its world position for one second in the Scene view.
    /// </summary>
    private void DebugDrawRectangle(Vector3 position, Vector3 extents, Color color)
    {
        Vector3 leftTop = position + new Vector3(-extents.x, 0f, extents.z);
        Vector3 rightTop = position + new Vector3(extents.x, 0f, extents.z);
        Vector3 rightBottom = position + new Vector3(extents.x, 0f, -extents.z);
        Vector3 leftBottom = position + new Vector3(-extents.x, 0f, -extents.z);
        Debug.DrawLine(leftTop, rightTop, color, 1f);
        Debug.DrawLine(rightTop, rightBottom, color, 1f);
        Debug.DrawLine(rightBottom, leftBottom, color, 1f);
        Debug.DrawLine(leftBottom, leftTop, color, 1f);
    }
}
