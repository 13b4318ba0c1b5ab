using UnityEngine;

/// <summary>
/// Finds what lies under a screen position: a point of a horizontal plane, a pickable
/// object, or the HUD.
/// </summary>
public static class Picker
{
	/// <summary>
	/// Whether the pointer was on a HUD object at the last PickGuiObject; BaseGuiContext picks at each press.
	/// </summary>
	public static bool DownOnHud { get; private set; }
	
	
	/// <summary>
	/// Casts a ray from the main camera through the screen position onto the horizontal plane
	/// through planePosition. A two-sided plane is also hit from below.
	/// </summary>
	public static bool CalculateHitPosition(Vector3 screenPosition, Vector3 planePosition, out Vector3 hitPosition, bool twoSided = true)
	{
		Ray ray = Camera.main.ScreenPointToRay(screenPosition);
		hitPosition = Vector3.zero;
		
		float height = ray.origin.y - planePosition.y;
		if (ray.direction.y == 0f || (!twoSided && height < 0f))
		{
			return false;
		}
		
		float distance = -height / ray.direction.y;
		if (distance < 0f)
		{
			return false;
		}
		
		hitPosition = ray.GetPoint(distance);
		return true;
	}
	
	
	/// <summary>
	/// Returns the object of the layer mask the main camera sees at the screen position, or null.
	/// </summary>
	public static GameObject PickObject(Vector3 screenPosition, int layerMask)
	{
		RaycastHit hit;
		if (Physics.Raycast(Camera.main.ScreenPointToRay(screenPosition), out hit, Mathf.Infinity, layerMask))
		{
			return hit.collider.gameObject;
		}
		return null;
	}
	
	
	/// <summary>
	/// Tests whether a HUD object of any camera lies at the screen position, or a UI item is held pressed by the
	/// touch, and sets DownOnHud.
	/// </summary>
	public static void PickGuiObject(Vector3 screenPosition)
	{
		int hudMask = LayerID.GetLayerMask(LayerID.Hud);
		DownOnHud = System.Array.Exists(Object.FindObjectsOfType<tk2dUIItem>(), item => item.IsPressed);
		foreach (Camera camera in Object.FindObjectsOfType<Camera>())
		{
			if ((camera.cullingMask & hudMask) != 0 && Physics.Raycast(camera.ScreenPointToRay(screenPosition), Mathf.Infinity, hudMask))
			{
				DownOnHud = true;
				return;
			}
		}
	}
}
