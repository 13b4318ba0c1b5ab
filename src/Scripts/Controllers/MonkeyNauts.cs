/*
 * Keeps a pool of MonkeyNaut objects and the points they wander between around buildings.
 * Initialize returns every active monkey to the pool, rebuilds the shared path points from the
 * building list and spawns one villager per building. The pool lives in static lists: getFromCache
 * moves a monkey from cachedMonkeys, or a new instance, into worldMonkeys, and the return methods
 * move it back, deactivated. GetSpawnPoint and GetNextPathPoint pick randomized targets from the
 * same static point list, so they need updatePathpoints to have added points first.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonkeyNauts : MonoBehaviour {
    public float heightRange = 15f;

    private Transform parentTransform;
    private float centerOffset = 10f;
    public int villagerCount = 30;
    private List<Vector3> nextPossiblePathPoints = new List<Vector3>();

    public static MonkeyNauts ActiveInstance { get; private set; }

    private static List<Vector3> pathPoints = new List<Vector3>();
    private static List<MonkeyNaut> cachedMonkeys = new List<MonkeyNaut>();
	private static List<MonkeyNaut> worldMonkeys = new List<MonkeyNaut>();
	
    private static int cacheSize = 0;

    #region Monobehavior Stuff

    private void Awake() {
        // The most recently awakened instance becomes the one other code reaches through
        // ActiveInstance.
        ActiveInstance = this;
    }
    #endregion

	public void EjectMonkey(Transform shiptransform) {
        var ms = getFromCache();
        // The monkey joins the ship's parent, so copying the ship's local position and forward
        // places it exactly on the ship.
        ms.transform.parent = shiptransform.parent;
        ms.transform.localPosition = (shiptransform.localPosition);
        ms.transform.forward = (shiptransform.forward);

        ms.EjectFromShip();
    }

    /// <summary>
    /// Flags at most one monkey per call: the first in worldMonkeys not already marked as leaving.
    /// </summary>
    public void RemoveAVillager() {
		MonkeyNaut remover = null;
		foreach(MonkeyNaut ship in worldMonkeys)
		{
			if(!ship.isGoodByeMonkey)
			{
				remover = ship;
				break;
			}
		}
		
		if(remover != null)
			remover.SolongAndThanksForTheFish();
    }
	
	
    private void createVillagers(int count) {
		for(int i = 0; i < count; i++)
		{
	        var ms = getFromCache();
	        ms.transform.parent = parentTransform;
	        ms.transform.localPosition = (GetSpawnPoint());
	        ms.decideOnNextStep();
		}
    }

    public void Initialize(List<Building> buildings , Transform parent) {
		returnMonkeysToCache();
        parentTransform = parent;
        updatePathpoints(buildings);
        // GetSpawnPoint indexes pathPoints, so villagers are only spawned when at least one
        // building produced points.
        if (pathPoints.Count > 0)
            createVillagers(buildings.Count);
    }

    /// <summary>
    /// Each building with a view, other than the main reactor, adds four points at the corners of a
    /// square 2 * centerOffset wide; for a building at (50, 0, 30) they are (40, 0, 20), (60, 0,
    /// 20), (60, 0, 40), (40, 0, 40).
    /// </summary>
    public void updatePathpoints(List<Building> buildings) {
        pathPoints.Clear();

        Vector3 pointPosition;
        foreach (Building building in buildings) {
            if (building.View != null &&
                building.Template.TypeID != BuildingTypes.MainReactor) {
                pointPosition = building.View.transform.localPosition;
                pointPosition.x -= centerOffset;
                pointPosition.z -= centerOffset;
                pathPoints.Add(pointPosition);

                pointPosition.x += 2 * centerOffset;
                pathPoints.Add(pointPosition);

                pointPosition.z += 2 * centerOffset;
                pathPoints.Add(pointPosition);

                pointPosition.x -= 2 * centerOffset;
                pathPoints.Add(pointPosition);
            }
        }
    }

    public Vector3 GetSpawnPoint() {
        Vector3 bPoint = pathPoints[Random.Range(0, pathPoints.Count)];
        bPoint += Random.onUnitSphere * centerOffset;
        bPoint.y += Random.Range(-5f, 5f);
        return bPoint;
    }

    public Vector3 GetNextPathPoint(Vector3 currentPos) {
        nextPossiblePathPoints.Clear();

        // Only points between 5 and 25 units from the flattened position count as next steps; with
        // none, any point is returned without jitter.
        currentPos.y = 0;
        foreach (Vector3 point in pathPoints) {
            float pointDistance = Vector3.Distance(currentPos, point);
            if (pointDistance < 25f &&
                pointDistance > 5.0f) {
                nextPossiblePathPoints.Add(point);
            }
        }

        if (nextPossiblePathPoints.Count > 0) {
            Vector3 bPoint = nextPossiblePathPoints[Random.Range(0, nextPossiblePathPoints.Count)];
            bPoint += Random.onUnitSphere * 5f;
            bPoint.y += Random.Range(-heightRange, heightRange);
            return bPoint;
        } else {
            return pathPoints[Random.Range(0, pathPoints.Count)];
        }
    }

    public static MonkeyNaut getFromCache() {
        MonkeyNaut monkey = null;
        if (cachedMonkeys.Count > 0) {
            monkey = cachedMonkeys[0];
            cachedMonkeys.Remove(monkey);
        }

        if (monkey == null) {
            // An empty pool creates a new instance; cacheSize counts every instance created this
            // way.
            monkey = Instantiate(PrefabLibrary.ActiveInstance.MonkeyNautPrefab) as MonkeyNaut;
            cacheSize++;
        }

		worldMonkeys.Add(monkey);
        monkey.isGoodByeMonkey = false;
        monkey.isEjectMonkey = false;
        monkey.gameObject.SetActive(true);
        return monkey;
    }
    #region Cache methods
	
	public void returnSingleMonkeyToCache(MonkeyNaut monkey)
	{
        if (monkey != null)
        {
            monkey.gameObject.SetActive(false);
            monkey.isEjectMonkey = false;
			worldMonkeys.Remove(monkey);
            cachedMonkeys.Add(monkey);
        }
	}
	
    public void returnMonkeysToCache() {
        foreach (MonkeyNaut ms in worldMonkeys) {
            if (ms != null) {
                ms.gameObject.SetActive(false);
                ms.isEjectMonkey = false;
                cachedMonkeys.Add(ms);
                ms.transform.parent = PrefabLibrary.ActiveInstance.ObjectCache;
            }
        }
		// Cleared after the loop because removing from worldMonkeys while enumerating it would
		// throw.
		worldMonkeys.Clear();
    }
    #endregion
}
