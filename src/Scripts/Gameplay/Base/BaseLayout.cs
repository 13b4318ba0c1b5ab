using System;
using System.Collections.Generic;
using UnityEngine;

public class BaseLayout : MonoBehaviour
{
	public const float CellSize = 20f;
	public const int MapSize = 10;
	public const int MapLimit = 9;
	public const int CellCount = 100;
	
	private const int UnoccupiedValue = -1;
	private const int MainReactorSize = 2;
	
	private const int MaxBuildingCount = 97;
	private const int MaxLinkCount = 90;
	
	private int buildingCount;
	private readonly Building[] buildings = new Building[MaxBuildingCount];
	
	private readonly GameObject[] hLinks = new GameObject[MaxLinkCount];
	private readonly GameObject[] vLinks = new GameObject[MaxLinkCount];
	
	private readonly int[] occupationMap = new int[CellCount];
	private readonly List<int> unpowered = new List<int>(CellCount);
	
	private Building mainReactor;
	
	
	public static bool AreValidBuildingCoordinates(int x, int z)
	{
		return x >= 0 && x < MapSize && z >= 0 && z < MapSize;
	}

	
	public static bool AreValidAttackCoordinates(int x, int z)
	{
		return x >= -1 && x < (MapSize + 1) && z >= -1 && z < (MapSize + 1);
	}
	
	
	public static void ClampCoordinates(ref int x, ref int z)
	{
		x = Mathf.Clamp(x, 0, MapLimit);
		z = Mathf.Clamp(z, 0, MapLimit);
	}
	
	
	public static int CoordinatesToIndex(int x, int z)
	{
		ClampCoordinates(ref x, ref z);
		return z * MapSize + x;
	}
	
	
	public static void CoordinatesFromIndex(int cellIndex, out int x, out int z)
	{
		x = cellIndex % MapSize;
		z = (cellIndex - x) / MapSize;
		
		ClampCoordinates(ref x, ref z);
	}
	
	
	public static int PositionToIndex(Vector3 position)
	{
		int x, z;
		PositionToCoordinates(position, out x, out z);
		return CoordinatesToIndex(x, z);
	}
	
	
	public static Vector3 PositionFromIndex(int cellIndex)
	{
		int x, z;
		CoordinatesFromIndex(cellIndex, out x, out z);
		return PositionFromCoordinates(x, z);
	}
	
	
	public static void PositionToCoordinates(Vector3 position, out int x, out int z)
	{
		int offsetFactor = MapSize / 2; // 10 / 2 = 5
		
		float invCellSize = 1f / CellSize; // 0.05
		
		x = Mathf.RoundToInt(position.x * invCellSize - 0.5f) + offsetFactor;
		z = Mathf.RoundToInt(position.z * invCellSize - 0.5f) + offsetFactor;
	}
	
	
	public static Vector3 PositionFromCoordinates(int x, int z)
	{
		int offsetFactor = MapSize / 2; // 10 / 2 = 5
		x -= offsetFactor;
		z -= offsetFactor;
		
		Vector3 centerPosition = new Vector3(
			x: CellSize * (x + 0.5f),
			y: 0,
			z: CellSize * (z + 0.5f)
		);
		
		return centerPosition;
	}
	
	
	public static bool AreValidBuildingCoordinates(float x, float z)
	{
		return x >= 0f && x < MapSize && z >= 0f && z < MapSize;
	}
	
	
	public static void ClampCoordinates(ref float x, ref float z)
	{
		float lim = MapSize;
		
		x = Mathf.Clamp(x, 0f, lim);
		z = Mathf.Clamp(z, 0f, lim);
	}
	
	
	public static int CoordinatesToIndex(float x, float z)
	{
		float lim = MapSize - 0.01f;
		
		x = Mathf.Clamp(x, 0f, lim);
		z = Mathf.Clamp(z, 0f, lim);
		
		return Mathf.FloorToInt(z) * MapSize + Mathf.FloorToInt(x);
	}
	
	
	public static void CoordinatesFromIndex(int cellIndex, out float x, out float z)
	{
		x = cellIndex % MapSize;
		z = (cellIndex - x) / MapSize;
		
		x = Mathf.Clamp(x, 0f, MapLimit);
		z = Mathf.Clamp(z, 0f, MapLimit);
	}

	
	public static void PositionToCoordinates(Vector3 position, out float x, out float z)
	{
		float offsetFactor = MapSize * 0.5f; // 10 * 0.5f = 5f
		float invCellSize = 1f / CellSize; // 0.05f
		
		x = position.x * invCellSize + offsetFactor;
		z = position.z * invCellSize + offsetFactor;
	}
	

	public static Vector3 PositionFromCoordinates(float x, float z)
	{
		float offsetFactor = MapSize * 0.5f; // 10 * 0.5f = 5f
		x -= offsetFactor;
		z -= offsetFactor;
		
		Vector3 centerPosition = new Vector3(
			x: CellSize * x,
			y: 0f,
			z: CellSize * z
		);
		
		return centerPosition;
	}
	
	
	public void Initialize(List<Building> buildings)
	{
		mainReactor = null;
		
		foreach (Building building in buildings)
		{
			BuildingTemplate template = building.Template;
			
			if (template.TypeID == BuildingTypes.MainReactor)
			{
				mainReactor = building;
				
				int typeID = BuildingTypes.MainReactor;
				
				int x, z;
				CoordinatesFromIndex(building.CellIndex, out x, out z);
				
				Occupy(CoordinatesToIndex(x + 1, z), typeID);
				Occupy(CoordinatesToIndex(x , z + 1), typeID);
				Occupy(CoordinatesToIndex(x + 1, z + 1), typeID);
			}
			
			if (building.CellIndex < 0)
			{
				// The building hasn't been placed, ignore.
				continue;
			}
			
			this.buildings[this.buildingCount++] = building;
			
			GameObject buildingPrefab = PrefabDB.GetBuildingPrefab(template.TypeID, template.Level);
			GameObject buildingObject = Instantiate(buildingPrefab) as GameObject;
			buildingObject.name = building.GetInstanceName();
			
			buildingObject.transform.parent = transform;
			buildingObject.transform.localPosition = PositionFromIndex(building.CellIndex);
			
			buildingObject.GetComponent<BuildingView>().Initialize(building);
			
			building.View = buildingObject;
			
			Occupy(building.CellIndex, template.TypeID);
		}
		
		mainReactor.View.transform.localPosition = AdjustByCellFactor(mainReactor.View.transform.localPosition, 0.5f, 0.5f);
	}
	
	
	public void Include(Building building)
	{
		BuildingTemplate template = building.Template;
		
		buildings[buildingCount++] = building;
		
		GameObject buildingPrefab = PrefabDB.GetBuildingPrefab(template.TypeID, template.Level);
		GameObject buildingObject = Instantiate(buildingPrefab) as GameObject;
		buildingObject.name = template.Name + " (ID: " + building.ID + ")";
		
		buildingObject.transform.parent = transform;
		buildingObject.transform.localPosition = PositionFromIndex(building.CellIndex);
		
		buildingObject.GetComponent<BuildingView>().Initialize(building);
		
		building.View = buildingObject;
		
		Occupy(building.CellIndex, template.TypeID);
	}
	
	
	public void Exclude(Building building)
	{
		BuildingTemplate template = building.Template;
		
		Deoccupy(building.CellIndex);
		
		if (template.TypeID == BuildingTypes.MainReactor)
		{
			int x, z;
			CoordinatesFromIndex(building.CellIndex, out x, out z);
			
			Deoccupy(CoordinatesToIndex(x + 1, z));
			Deoccupy(CoordinatesToIndex(x , z + 1));
			Deoccupy(CoordinatesToIndex(x + 1, z + 1));
		}
		
		Destroy(building.View);
		building.View = null;
		
		int writeIndex = buildingCount;
		
		for (int readIndex = 0; readIndex < buildingCount; readIndex++)
		{
			if (buildings[readIndex].ID == building.ID)
			{
				writeIndex = readIndex;
			}
		}
		
		if (writeIndex >= buildingCount)
		{
			Debug.LogWarning("The building " + building.GetInstanceName() + " cannot be excluded from the base layout! Ignoring.");
			return;
		}
		
		// Overwrite old array contents.
		for (int nextIndex = writeIndex, lastIndex = buildingCount - 1; nextIndex < lastIndex; nextIndex++)
		{
			buildings[nextIndex] = buildings[nextIndex + 1];
		}
		buildings[--buildingCount] = null;
	}
	
	
	public bool IsOccupied(int cellIndex)
	{
		return occupationMap[cellIndex] > 0;
	}
	
	
	public bool Occupy(int cellIndex, int typeID)
	{
		if (IsOccupied(cellIndex))
		{
			return false;
		}
		
		occupationMap[cellIndex] = typeID;
		
		CheckIntegrity();
		
		AddLinks(cellIndex);
		
		return true;
	}
	
	
	public bool Deoccupy(int cellIndex)
	{
		occupationMap[cellIndex] = UnoccupiedValue;
		
		RemoveLinks(cellIndex);
		
		CheckIntegrity();
		
		return true; // NOTE Always returns true at this time.
	}
	
	
	public bool IsMovable(int cellIndex)
	{
		if (cellIndex < 0 || cellIndex >= CellCount)
		{
			return false;
		}
		
		return occupationMap[cellIndex] != BuildingTypes.MainReactor;
	}
	
	
	public bool IsValidIfOccupied(int cellIndex)
	{
		if (IsOccupied(cellIndex))
		{
			return false;
		}
		
		// Occupy & Check.
		occupationMap[cellIndex] = int.MaxValue;
		CheckIntegrity();
		bool isValid = unpowered.Count <= 0;
		
		// Deoccupy & Check.
		occupationMap[cellIndex] = UnoccupiedValue;
		CheckIntegrity();
		
		return isValid;
	}
	
	
	public bool IsValidIfDeoccupied(int cellIndex)
	{
		if (!IsOccupied(cellIndex))
		{
			return true;
		}
		
		// Remember the constructed building's type for restoring later.
		int previousTypeID = occupationMap[cellIndex];
		
		// Deoccupy & Check.
		occupationMap[cellIndex] = UnoccupiedValue;
		CheckIntegrity();
		bool isValid = unpowered.Count <= 0;
		
		// Restore, Occupy & Check.
		occupationMap[cellIndex] = previousTypeID;
		CheckIntegrity();
		
		return isValid;
	}
	
	
	public int FindFirstUnoccupiedIndex()
	{
		int maxIndex = MapSize - 1;
		
		int x = maxIndex / 2;
		int z = x;
		
		int direction = 1;
		int directionSwitchLimit = 1;
		
		int index = CoordinatesToIndex(x, z);
		
		if (!IsOccupied(index))
		{
			return index;
		}
		
		for (int checkedCellCount = 1; checkedCellCount < CellCount;)
		{
			for (int i = 0; i < directionSwitchLimit; i++)
			{
				x += direction;
				index = CoordinatesToIndex(x, z);
				
				if (!IsOccupied(index))
				{
					return index;
				}
				
				checkedCellCount++;
			}
			
			for (int i = 0; i < directionSwitchLimit; i++)
			{
				z += direction;
				index = CoordinatesToIndex(x, z);
				
				if (!IsOccupied(index))
				{
					return index;
				}
				
				checkedCellCount++;
			}
			
			direction = -direction;
			directionSwitchLimit++;
		}
		
		return UnoccupiedValue;
	}


	public Building FindClosestBuilding(int cellIndex, out int closestX, out int closestZ, Building excluded)
	{
		int x, z;
		CoordinatesFromIndex(cellIndex, out x, out z);
		
		closestX = x;
		closestZ = z;
		
		Building closestBuilding = null;
		
		int shortestDelta = int.MaxValue;
		
		for (int i = 0; i < buildingCount; i++)
		{
			Building building = buildings[i];
			
			if (building == excluded)
			{
				continue;
			}
			
			int nx, nz;
			CoordinatesFromIndex(building.CellIndex, out nx, out nz);
				
			int delta = Mathf.Abs(x - nx) + Mathf.Abs(z - nz);
				
			if (delta < shortestDelta)
			{
				shortestDelta = delta;
				closestBuilding = building;
				
				closestX = nx;
				closestZ = nz;
			}
		}
		
		if (closestBuilding != null && mainReactor.BattleState.Status != BattleStatus.Destroyed)
		{
			// The main reactor also covers the three other cells of its square.
			int rx, rz;
			CoordinatesFromIndex(mainReactor.CellIndex, out rx, out rz);
			
			int[] reactorCells = new int[] { rx + 1, rz, rx, rz + 1, rx + 1, rz + 1 };
			
			for (int i = 0; i < reactorCells.Length; i += 2)
			{
				int nx = reactorCells[i];
				int nz = reactorCells[i + 1];
				
				int delta = Mathf.Abs(x - nx) + Mathf.Abs(z - nz);
				
				if (delta < shortestDelta)
				{
					shortestDelta = delta;
					closestBuilding = mainReactor;
					
					closestX = nx;
					closestZ = nz;
				}
			}
		}
		
		return closestBuilding;
	}
	
	
	public Building FindClosestBuilding(Vector3 referencePosition)
	{
		int x, z;
		
		return FindClosestBuilding(PositionToIndex(referencePosition), out x, out z, null);
	}
	
	
	public int FindClosestUnoccupiedIndex(int cellIndex, Building excluded)
	{
		int xa, za;
		CoordinatesFromIndex(cellIndex, out xa, out za);
		
		int xb, zb;
		FindClosestBuilding(cellIndex, out xb, out zb, excluded);
		
		int closestIndex = cellIndex;
		
		int xd = xa - xb;
		int zd = za - zb;
		
		int x, z;
		
		int ihDx = UnoccupiedValue;
		int ivDx = UnoccupiedValue;
		
		x = xb;
		z = zb + ((zd >= 0) ? 1 : -1);
		
		int ihIndex = CoordinatesToIndex(x, z);
		if (occupationMap[ihIndex] == UnoccupiedValue)
		{
			ihDx = ihIndex;
		}
		
		x = xb + ((xd >= 0) ? 1 : -1);
		z = zb;
		
		int ivIndex = CoordinatesToIndex(x, z);
		if (occupationMap[ivIndex] == UnoccupiedValue)
		{
			ivDx = ivIndex;
		}
		
		if (Mathf.Abs(xd) < Mathf.Abs(zd))
		{
			if (ihDx >= 0)
			{
				closestIndex = ihDx;
			}
			else if (ivDx >= 0)
			{
				closestIndex = ivDx;
			}
		}
		else
		{
			if (ivDx >= 0)
			{
				closestIndex = ivDx;
			}
			else if (ihDx >= 0)
			{
				closestIndex = ihDx;
			}
		}
		
		return closestIndex;
	}
	
	
	public bool FindClosestAttackPosition(Vector3 localPosition, ref Vector3 attackPosition)
	{
		// Check if the mouse hit position is a valid attack position in the home base layout. 
		// A valid attack position is one that is an unoccupied cell (as opposed to a cell
		// on which there is a building) or, in general, a coordinate that hits no building
		// when rounded.
		
		float x, z;
		PositionToCoordinates(localPosition, out x, out z); // Map position to cell positions.
		
		int cellIndex;
		
		if (AreValidBuildingCoordinates(x, z))
		{
			// Non-rounded coordinates fall within an interior cell.
			cellIndex = CoordinatesToIndex(x, z);
			
			if (!IsOccupied(cellIndex))
			{
				attackPosition = PositionFromIndex(cellIndex);
				
				return true;
			}
		}
		
		bool found = false;
		
		float arrayLimit = MapSize;
		
		float distance;
		float shortestDistance = float.MaxValue;
		
		float shortestX = 0f;
		float shortestZ = 0f;
		
		for (float i = -1f; i <= arrayLimit; i++)
		{
			for (float j = -1f; j <= arrayLimit; j++)
			{
				bool isAttackable;
				
				if (j >= 0f && j < arrayLimit && i >= 0f && i < arrayLimit)
				{
					// Build new coordinates out of the non-rounded ones.
					cellIndex = CoordinatesToIndex(j, i);
					
					// Is this coordinate an attackable position?
					isAttackable = !IsOccupied(cellIndex);
				}
				else
				{
					// In addition, all positions outside interior cells can be attacked.
					isAttackable = true;
				}
				
				// Calculate squared distance to this cell center.
				float deltaX = 0.5f + j - x;
				float deltaZ = 0.5f + i - z;
				distance = deltaX * deltaX + deltaZ * deltaZ;
				
				if (isAttackable && distance < shortestDistance)
				{
					// This attackable cell is the closest one so far!
					shortestDistance = distance;
					shortestX = j + 0.5f;
					shortestZ = i + 0.5f;
					
					found = true;
				}
			}
		}
		
		if (found)
		{
			// The shortest distance to one attackable cell is now known. 
			// Obtain local coordinates.
			attackPosition = PositionFromCoordinates(shortestX, shortestZ);
		}
		
		return found;
	}

	
	public Building GetAt(int cellIndex)
	{
		
		Building result = null;
		
		if (occupationMap[cellIndex] == BuildingTypes.MainReactor)
		{
			return mainReactor;
		}
		
		for (int i = 0; i < buildingCount; i++)
		{
			Building b = buildings[i];
			
			if (b.CellIndex == cellIndex)
			{
				return b;
			}
		}
		
		return result;
	}
	
	
	public void CopyBuildingsTo(List<Building> buildings)
	{
		buildings.Clear();
		
		for (int i = 0; i < buildingCount; i++)
		{
			buildings.Add(this.buildings[i]);
		}
	}
	
	
	public List<int> GetUnpoweredList()
	{
		return unpowered;
	}
	
	public Vector3 GetLocal(Vector3 worldPosition)
	{
		return worldPosition - transform.position;
	}
	
	void Awake()
	{
		for (int i = 0; i < CellCount; i++)
		{
			occupationMap[i] = UnoccupiedValue;
		}
		
		Transform linkContainer = new GameObject("!LinkContainer").transform;
		linkContainer.parent = transform;
		linkContainer.localPosition = Vector3.zero; 
		
		Quaternion rotation90AroundY = Quaternion.AngleAxis(90f, Vector3.up);
		
		// halfCellSize = CellSize / 2
		int halfCellSize = (int)(CellSize * 0.5f); // 20 * 0.5 = 10
		
		int limit = MapSize - 1; // 10 - 1 = 9
		
		Vector3 start;
		Vector3 cursor;
		
		start = PositionFromCoordinates(0, 0);
		start.x += halfCellSize; // 10
		cursor = start;
		
		GameObject buildingLink;
		int n = 0;
		for (int i = 0; i < MapSize; ++i)
		{
			for (int j = 0; j < limit; ++j)
			{
				buildingLink = Instantiate(PrefabLibrary.ActiveInstance.BuildingLink) as GameObject;
				buildingLink.SetActive(false);
				
				buildingLink.transform.parent = linkContainer;
				buildingLink.transform.localPosition = cursor;
				buildingLink.transform.localRotation = Quaternion.identity;
				
				hLinks[n++] = buildingLink;
				
				cursor.x += CellSize;
			}
			
			cursor.x = start.x;
			cursor.z += CellSize;
		}
		
		start = PositionFromCoordinates(0, 0);
		start.z += halfCellSize; // 10
		cursor = start;
		
		int x = 0;
		for (int j = 0; j < limit; ++j)
		{
			for (int i = 0; i < MapSize; ++i)
			{
				buildingLink = Instantiate(PrefabLibrary.ActiveInstance.BuildingLink) as GameObject;
				buildingLink.SetActive(false);
				
				buildingLink.transform.parent = linkContainer;
				buildingLink.transform.localPosition = cursor;
				buildingLink.transform.localRotation = rotation90AroundY;
				
				vLinks[x++] = buildingLink;
				
				cursor.x += CellSize;
			}
			
			cursor.x = start.x;
			cursor.z += CellSize;
		}
		
	}

	
	private void CheckIntegrity()
	{
		unpowered.Clear();
		
		List<int> powered = new List<int>(CellCount);
		
		for (int i = 0; i < CellCount; i++)
		{
			if (IsOccupied(i))
			{
				if (IsMovable(i))
				{
					unpowered.Add(i);
				}
				else
				{
					powered.Add(i);
				}
			}
		}
		
		int lastIndex = MapSize - 1;
		
		for (int readIndex = 0; readIndex < powered.Count; readIndex++)
		{
			int cellIndex = powered[readIndex];
			
			if (cellIndex < 0 || cellIndex >= CellCount)
			{
				continue;
			}
			
			int x, z;
			CoordinatesFromIndex(cellIndex, out x, out z);
			
			int nextIndex;
			
			if (x > 0)
			{
				nextIndex = cellIndex - 1;
				SampleAndAdd(nextIndex, powered);
			}
			
			if (x < lastIndex)
			{
				nextIndex = cellIndex + 1;
				SampleAndAdd(nextIndex, powered);
			}
			
			if (z > 0)
			{
				nextIndex = cellIndex - MapSize;
				SampleAndAdd(nextIndex, powered);
			}
			
			if (z < lastIndex)
			{
				nextIndex = cellIndex + MapSize;
				SampleAndAdd(nextIndex, powered);
			}

		}
		
		powered.Clear();
	}
	
	
	private void AddLinks(int cellIndex)
	{
		int x, z;
		CoordinatesFromIndex(cellIndex, out x, out z);
		
		int lastIndex = MapSize - 1;

		// Check whether the occupation refers to the main reactor.
		bool mainReactorOccupation = occupationMap[CoordinatesToIndex(x, z)] == BuildingTypes.MainReactor;
		
		GameObject link;
		int linkIndex;
		
		int testedCellIndex;
		int testedCellTypeID;
		
		testedCellIndex = CoordinatesToIndex(x - 1, z);
		testedCellTypeID = occupationMap[testedCellIndex];
		if (x > 0 && testedCellTypeID != UnoccupiedValue)
		{
			// Building link going left.
			if (!mainReactorOccupation || testedCellTypeID != BuildingTypes.MainReactor)
			{
				linkIndex = z * lastIndex + (x - 1);
				
				link = hLinks[linkIndex];
				link.SetActive(true);
			}
		}
		
		testedCellIndex = CoordinatesToIndex(x + 1, z);
		testedCellTypeID = occupationMap[testedCellIndex];
		if (x < lastIndex && testedCellTypeID != UnoccupiedValue)
		{
			// Building link going right.
			if (!mainReactorOccupation || testedCellTypeID != BuildingTypes.MainReactor)
			{
				linkIndex = z * lastIndex + x;
				link = hLinks[linkIndex];
				link.SetActive(true);
			}
		}
		
		testedCellIndex = CoordinatesToIndex(x, z - 1);
		testedCellTypeID = occupationMap[testedCellIndex];
		if (z > 0 && testedCellTypeID != UnoccupiedValue)
		{
			// Building link going down.
			if (!mainReactorOccupation || testedCellTypeID != BuildingTypes.MainReactor)
			{
				linkIndex = (z - 1) * MapSize + x;
				link = vLinks[linkIndex];
				link.SetActive(true);
			}
		}
		
		testedCellIndex = CoordinatesToIndex(x, z + 1);
		testedCellTypeID = occupationMap[testedCellIndex];
		if (z < lastIndex && testedCellTypeID != UnoccupiedValue)
		{
			// Building link going up.
			if (!mainReactorOccupation || testedCellTypeID != BuildingTypes.MainReactor)
			{
				linkIndex = z * MapSize + x;
				link = vLinks[linkIndex];
				link.SetActive(true);
			}
		}
	}
	
	
	private void RemoveLinks(int cellIndex)
	{
		int x, z;
		CoordinatesFromIndex(cellIndex, out x, out z);
		
		int lastIndex = MapSize - 1;
		
		GameObject link;
		int linkIndex;
		
		if (x > 0 && occupationMap[CoordinatesToIndex(x - 1, z)] != UnoccupiedValue)
		{
			// Building link going left.
			linkIndex = z * lastIndex + (x - 1);
			link = hLinks[linkIndex];
			link.SetActive(false);
		}
		
		if (x < lastIndex && occupationMap[CoordinatesToIndex(x + 1, z)] != UnoccupiedValue)
		{
			// Building link going right.
			linkIndex = z * lastIndex + x;
			link = hLinks[linkIndex];
			link.SetActive(false);
		}
		
		if (z > 0 && occupationMap[CoordinatesToIndex(x, z - 1)] != UnoccupiedValue)
		{
			// Building link going down.
			linkIndex = (z - 1) * MapSize + x;
			link = vLinks[linkIndex];
			link.SetActive(false);
		}
		
		if (z < lastIndex && occupationMap[CoordinatesToIndex(x, z + 1)] != UnoccupiedValue)
		{
			// Building link going up.
			linkIndex = z * MapSize + x;
			link = vLinks[linkIndex];
			link.SetActive(false);
		}
	}
	
	
	private static Vector3 AdjustByCellFactor(Vector3 position, float cellX, float cellZ)
	{
		position.x += CellSize * cellX;
		position.z += CellSize * cellZ;
		
		return position;
	}
	
	
	private void SampleAndAdd(int cellIndex, List<int> openList)
	{
		if (IsOccupied(cellIndex) && !openList.Contains(cellIndex))
		{
			openList.Add(cellIndex);
			
			bool unpoweredWasRemoved = unpowered.Remove(cellIndex);
			if (!unpoweredWasRemoved)
			{
				Debug.LogWarning("Could not remove from unpowered list: " + cellIndex);
			}
		}
	}
}
