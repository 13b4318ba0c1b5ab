/*
 * Turns one mesh renderer into a flying debris piece. Create copies the source's mesh, material
 * and transform and picks a random drift velocity, spin and lifetime; returnSoon then schedules
 * impact bursts. Update moves and spins the piece in its parent's space until ReturnToCache parks
 * it under ObjectCache and lists it for reuse. Pieces come from a static pool shared by all
 * callers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class BuildingFractureFx : MonoBehaviour
{

    public ParticleSystem Sparks;
    [SerializeField]
    private float MaxMovementSpeed = 8f;
    [SerializeField]
    private float MaxRotationSpeed = 50f;
    [SerializeField]
    private float MinDuration = 1f;
    [SerializeField]
    private float MaxDuration = 3f;
    private float duration = 1f;

    private Vector3 moveSpeed;
    private Vector3 rotationSpeed;

    private MeshFilter meshFilter;
    private MeshRenderer meshRenderer;

    static List<BuildingFractureFx> cachedHits = new List<BuildingFractureFx>();
    static int totalCacheSize = 0;

    public static void Create(Transform parent, MeshRenderer source)
    {        
        BuildingFractureFx effect = BuildingFractureFx.FetchFromCache(parent);
            
        effect.meshFilter.sharedMesh = source.GetComponent<MeshFilter>().sharedMesh;
        effect.meshRenderer.sharedMaterial = source.sharedMaterial;

        // insideUnitSphere has length at most one, so drift is at most MaxMovementSpeed parent
        // units per second and spin at most MaxRotationSpeed degrees per second.
        effect.moveSpeed = UnityEngine.Random.insideUnitSphere * effect.MaxMovementSpeed;
        effect.rotationSpeed = UnityEngine.Random.insideUnitSphere * effect.MaxRotationSpeed;

        effect.transform.position = source.transform.position;
        effect.transform.rotation = source.transform.rotation;
        effect.transform.localScale = source.transform.localScale;

        effect.duration = UnityEngine.Random.Range(effect.MinDuration, effect.MaxDuration);

        effect.returnSoon();

        // Only warns; the piece still flies and bursts, and getMeshCenter falls back to the
        // parent's origin.
        if (effect.meshFilter.sharedMesh == null)
        {
            Debug.LogWarning(source.name + " has no shared mesh! (Parent: " + source.transform.parent + ")");
        }
    }//Create

    static BuildingFractureFx FetchFromCache(Transform parent)
    {
        BuildingFractureFx effect = null;
        if (cachedHits.Count > 0)
        {
            effect = cachedHits[0];
            // Takes the oldest returned piece first.
            cachedHits.RemoveAt(0);
        }
        if (effect == null)
        {
            effect = UnityEngine.Object.Instantiate<BuildingFractureFx>(PrefabLibrary.ActiveInstance.BuildingFractureFx);
            totalCacheSize += 1;
        }

        effect.transform.parent = parent;
       
        return effect;
    }

    public void createSparks()
    {
    }//createSparks

    public void returnSoon()
    {
        // With duration 2, impacts appear at 0 s from the call below, at 1 s, and at 2 s from
        // ReturnToCache.
        this.Invoke("ReturnToCache", duration);

        this.Invoke("createImpactFx", duration * 0.5f);
        this.createImpactFx();
    }

    Vector3 getMeshCenter()
    {
        if (meshFilter.sharedMesh == null)
        {
            return Vector3.zero;
        }

        // Maps the mesh-space bounds centre into parent space along the object's axes, scales it
        // per component, then offsets it by localPosition; e.g. centre (0,2,0) with no rotation,
        // scale (1,3,1) and localPosition (5,0,0) gives (5,6,0).
        Vector3 center = meshFilter.sharedMesh.bounds.center;
        Vector3 position = center.x * transform.right;
        position += center.y * transform.up;
        position += center.z * transform.forward;
        position.Scale(transform.localScale);
        position += transform.localPosition;

        return position;
    }
  
    void createImpactFx()
    {
        ImpactFx.Create(transform.parent, getMeshCenter(), false, 0);
    }

    void ReturnToCache()
    {		
        createImpactFx();		
        this.gameObject.transform.parent = PrefabLibrary.ActiveInstance.ObjectCache;
        cachedHits.Add(this);
    }//ReturnToCache

    void Awake()
    {
        this.meshFilter = GetComponent<MeshFilter>();
        this.meshRenderer = GetComponent<MeshRenderer>();
    }
    
    void Update()
    {
        this.transform.localPosition += moveSpeed * Time.deltaTime;
        this.transform.localEulerAngles += rotationSpeed * Time.deltaTime;
    }
    
}//class
