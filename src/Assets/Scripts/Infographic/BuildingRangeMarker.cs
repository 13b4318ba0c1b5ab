/*
 * Marker component with no behaviour of its own; Awake is empty.
 */
using UnityEngine;

public class BuildingRangeMarker : MonoBehaviour
{	
	void Awake()
	{
	}
}
