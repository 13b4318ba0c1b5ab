/*
 * Holds the numeric unit type IDs, editable in the inspector, and serves them through static
 * properties. Awake registers the instance in a static field, and every static member reads
 * through that instance. IsGeneral treats the general IDs as one range. GetTypeFilterForGeneral
 * maps each general ID back to its regular unit's ID.
 */
using UnityEngine;

public sealed class UnitTypes : MonoBehaviour
{
	[SerializeField]
	[Header("Regular units")]
	private int    batID = 1;
	
	[SerializeField]
	private int    lemurID = 2;
	
	[SerializeField]
	private int    hummerID = 3;
	
	[SerializeField]
	private int    behemothID = 4;
	
	[SerializeField]
	private int    hornetID = 5;
	
	[SerializeField]
	private int    gremlinID = 6;
	
	[SerializeField]
	private int    harpyID = 7;
	
	[SerializeField]
	private int    dungBeetleID = 8;
	
	[SerializeField]
	private int	coconutID = 9;
	
	[SerializeField]
	[Header("General units")]
	private int    batGeneralID = 10;
	
	[SerializeField]
	private int    lemurGeneralID = 11;
	
	[SerializeField]
	private int    hornetGeneralID = 12;
	
	[SerializeField]
	private int    gremlinGeneralID = 13;
	
	[SerializeField]
	private int    harpyGeneralID = 14;
	
	/// <summary>
	/// Set in Awake, and the last instance to wake replaces any earlier one. Calling any static
	/// member before a UnitTypes has awakened throws a NullReferenceException.
	/// </summary>
	private static UnitTypes	activeInstance = null;
	
	public static int	Bat
	{
		get
		{
			return activeInstance.batID;
		}
	}
	
	public static int	Lemur
	{
		get
		{
			return activeInstance.lemurID;
		}
	}
	
	public static int	Hummer
	{
		get
		{
			return activeInstance.hummerID;
		}
	}
	
	public static int	Behemoth
	{
		get
		{
			return activeInstance.behemothID;
		}
	}
	
	public static int	Hornet
	{
		get
		{
			return activeInstance.hornetID;
		}
	}
	
	public static int	Gremlin
	{
		get
		{
			return activeInstance.gremlinID;
		}
	}
	
	public static int	Harpy
	{
		get
		{
			return activeInstance.harpyID;
		}
	}
	
	public static int	DungBeetle
	{
		get
		{
			return activeInstance.dungBeetleID;
		}
	}
	
	public static int	Coconut
	{
		get
		{
			return activeInstance.coconutID;
		}
	}	
	
	public static int	GeneralBat
	{
		get
		{
			return activeInstance.batGeneralID;
		}
	}
	
	public static int	GeneralLemur
	{
		get
		{
			return activeInstance.lemurGeneralID;
		}
	}
	
	public static int	GeneralHornet
	{
		get
		{
			return activeInstance.hornetGeneralID;
		}
	}
	
	public static int	GeneralGremlin
	{
		get
		{
			return activeInstance.gremlinGeneralID;
		}
	}
	
	public static int	GeneralHarpy
	{
		get
		{
			return activeInstance.harpyGeneralID;
		}
	}
	
	public static bool	IsGeneral(int typeID)
	{
		// A range check between batGeneralID and harpyGeneralID, so it is correct only while those
		// two bound all the general IDs. With the defaults, IDs 10 through 14 pass and 9 or 15
		// fail.
		return typeID >= activeInstance.batGeneralID && typeID <= activeInstance.harpyGeneralID;
	}
	
	/// <summary>
	/// For example, 12 (the hornet general by default) gives 5. It returns -1 for a non-general ID,
	/// and also for an ID inside the range that matches no general field.
	/// </summary>
	public static int GetTypeFilterForGeneral(int generalTypeID)
	{
		if (!IsGeneral(generalTypeID))
		{
			return -1;
		}
		
		int typeID = -1;
		if (generalTypeID == activeInstance.batGeneralID)
		{
			typeID = activeInstance.batID;
		}
		else if (generalTypeID == activeInstance.lemurGeneralID)
		{
			typeID = activeInstance.lemurID;
		}
		else if (generalTypeID == activeInstance.hornetGeneralID)
		{
			typeID = activeInstance.hornetID;
		}
		else if (generalTypeID == activeInstance.gremlinGeneralID)
		{
			typeID = activeInstance.gremlinID;
		}
		else if (generalTypeID == activeInstance.harpyGeneralID)
		{
			typeID = activeInstance.harpyID;
		}
		
		return typeID;
	}
	
	private void Awake()
	{
		activeInstance = this;
	}
}
