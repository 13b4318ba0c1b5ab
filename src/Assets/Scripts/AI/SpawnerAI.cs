/*
 * Fires projectiles at aiState.Target once the entity has arrived and its aim is ready, at most
 * once per 1/AttackRate of speed-scaled time. Each shot instantiates spawnPrefab at one spawn
 * point, or at every spawn point, and sets it up for flight. ProjectileMoverAI takes precedence
 * over ArcMoverAI. DamagerAI is set up but left disabled, so damage happens only when the mover
 * enables it on arrival. One Attack replay event is recorded per spawned object.
 */
using UnityEngine;

public sealed class SpawnerAI : MonoBehaviour
{
    [Tooltip("The AI module to activate when the entity needs to plan.")]
    [SerializeField]
    private PlannerAI plannerAI;
    
    [SerializeField]
    [Tooltip("Setting this will make spawning cycle through the spawn positions one at a time instead of spawning at all of them at once.")]
    private bool cycleSpawns = true;
    
    [SerializeField]
    private GameObject spawnPrefab;
    [SerializeField]
    private Transform[] spawnPositions;
    
    public bool CycleSpawns { get { return cycleSpawns; } }
    public GameObject SpawnPrefab { get { return spawnPrefab; } }
    public Transform[] SpawnPositions { get { return spawnPositions; } }
    
    private float spawnTimer = 0f;
    private int spawnIndex = 0;
    
    private AIState aiState;
    
    public void Initialize(AIState aiState)
    {
        this.aiState = aiState;
    }
    
    private void Update()
    {
        // The cooldown runs on scaled time. Example: AttackRate 2 gives 0.5s, and with SpeedFactor
        // 0.5 it lasts 1s of real time.
        if (spawnTimer > 0f) {
            spawnTimer -= aiState.BattleState.SpeedFactor * Time.deltaTime;
            return;
        }
        
        bool ready = aiState.IsAimReady && aiState.HasArrived;
        if (!ready || aiState.Target == null || aiState.Target.ViewTransform == null)
            return;
        
        float attackInterval = 1f / aiState.BattleState.AttackRate;
        spawnTimer = attackInterval;
        
        // Aims at a point on the target's box shrunk to 80% of its extents, nearest to this
        // spawner.
        Vector3 impactPoint = RangeChecks.ProjectPointOnBox(
            aiState.Target.ViewTransform, aiState.Target.Extents * 0.8f,
            Vector3.zero, transform.position
        );
        
        // Converted into the shared parent's space, because the movers and DamagerAI all work in
        // localPosition.
        impactPoint = transform.parent.InverseTransformPoint(impactPoint);
        
        if (!cycleSpawns) {
            foreach (Transform spawnPosition in spawnPositions) {
                GameObject spawnedPrefab = Instantiate(spawnPrefab);
                spawnedPrefab.transform.parent = transform.parent;
                spawnedPrefab.transform.position = spawnPosition.position;
                spawnedPrefab.transform.rotation = spawnPosition.rotation;
                
                ProjectileMoverAI pai = spawnedPrefab.GetComponent<ProjectileMoverAI>();
                ArcMoverAI aai = spawnedPrefab.GetComponent<ArcMoverAI>();
                DamagerAI dai = spawnedPrefab.GetComponent<DamagerAI>();
                // Each projectile gets its own AIState carrying the shooter's BattleState and
                // side, so damage amount and type come from the shooter.
                AIState prefabState = new AIState(aiState.BattleState, aiState.IsDefensive);
                prefabState.Target = aiState.Target;
                
                if (pai != null) {
                    pai.Initialize(aiState.Target, impactPoint);
                    pai.enabled = true;
                }
                else if (aai != null) {
                    aai.Initialize(impactPoint);
                    aai.enabled = true;
                }
                
                if (dai != null) {
                    dai.Initialize(prefabState, plannerAI.TargetOffence, plannerAI.TargetBuildings);
                    // Left disabled here. The projectile's mover enables it when the hit should
                    // happen.
                    dai.enabled = false;
                }
                
                // Recorded inside the loop, so a volley logs one Attack event per spawn position.
                BattleManager.RecordEvent(aiState.BattleState, ReplayEventType.Attack, aiState.Target.ReplayTrackIndex);
            }
        }
        else {
            Transform spawnPosition = spawnPositions[spawnIndex];
            GameObject spawnedPrefab = Instantiate(spawnPrefab);
            spawnedPrefab.transform.parent = transform.parent;
            spawnedPrefab.transform.position = spawnPosition.position;
            spawnedPrefab.transform.rotation = spawnPosition.rotation;
            
            ProjectileMoverAI pai = spawnedPrefab.GetComponent<ProjectileMoverAI>();
            ArcMoverAI aai = spawnedPrefab.GetComponent<ArcMoverAI>();
            DamagerAI dai = spawnedPrefab.GetComponent<DamagerAI>();
            AIState prefabState = new AIState(aiState.BattleState, aiState.IsDefensive);
            prefabState.Target = aiState.Target;
            
            if (pai != null) {
                pai.Initialize(aiState.Target, impactPoint);
                pai.enabled = true;
            }
            else if (aai != null) {
                aai.Initialize(impactPoint);
                aai.enabled = true;
            }
            
            if (dai != null) {
                dai.Initialize(prefabState, plannerAI.TargetOffence, plannerAI.TargetBuildings);
                dai.enabled = false;
            }
            
            // Round-robin over spawn points: with three points, shots come from 0, 1, 2, 0 and so
            // on.
            spawnIndex++;
            if (spawnIndex >= spawnPositions.Length)
                spawnIndex = 0;
            
            BattleManager.RecordEvent(aiState.BattleState, ReplayEventType.Attack, aiState.Target.ReplayTrackIndex);
        }
    }
}
