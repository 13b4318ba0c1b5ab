using System;
using UnityEngine;

[Serializable]
public class BuildingLevelData : IComparable
{
	/// <summary>
	/// Prefab of the 3D model to be loaded in resources.
	/// </summary>
	public GameObject BuildingPrefab;

	/// <summary>
	/// Level of this build. First build (index 0) starts with a level of one, and  the following sequantially increase by one from there.
	/// </summary>
	public int Level = 1;

	public int CompareTo(object other)
	{
		return Level - ((BuildingLevelData)other).Level;
	}
}
