using System;
using UnityEngine;

[Serializable]
public class BuildingTypeData : IComparable 
{
	/// <summary>
	/// Hard-coded type identifier that gets leveraged for actionable items in the game
	/// (e.g. Retrieve banana from banana farm, attach crystal to weapon, apply stats of defense unit...)
	/// Most cases, this identifier directly contains the class type (banana farm, weapon structure, crystals...)
	/// which removes the need for additional logic. Logic can then be created entirely around type identifier.
	/// In case a game-object (building) needs to independently identify itself, it can do so by accessing DynamicReference,
	/// which will automatically direct the object to the right DynamicObject (given that it exists).
	/// </summary>
	public int TypeID;

	/// <summary>
	/// Per-level model administration.
	/// </summary>
	public BuildingLevelData[] Levels = new BuildingLevelData[0];

	public int CompareTo( object other )
	{
		return TypeID - ((BuildingTypeData)other).TypeID;
	}
}
