/*
 * Turns this object's local rotation toward a world point at rotationSpeed degrees per second. It
 * reports completion through its own enabled flag: SetTarget enables it, and Update disables it
 * once within 0.25 degrees.
 */
using UnityEngine;

public class TargetLooker : MonoBehaviour
{
	const float AimThreshold = 0.25f;

	[SerializeField]
	float rotationSpeed = 180.0f;
	
	Quaternion targetLocalRotation = Quaternion.identity;
	
	/// <summary>
	/// Finished means disabled, so Update stops running until the next SetTarget.
	/// </summary>
	public bool HasFinished {
		get { return !enabled; }
		private set { enabled = !value; }
	}
	
	public void SetTarget(Vector3 worldPosition)
	{
		Transform parent = transform.parent;
		// Target and own position are both converted into parent space, and the direction between
		// them is turned into a local rotation. A zero-length direction leaves the old target and
		// state as they were.
		Vector3 parentTarget = parent.InverseTransformPoint(worldPosition);
		Vector3 localTarget = parentTarget - parent.InverseTransformPoint(transform.position);

		if(localTarget.sqrMagnitude > 0.0f) {
			localTarget.Normalize();
			targetLocalRotation = Quaternion.LookRotation(localTarget);
			HasFinished = false;
		}
	}
	
	void Awake()
	{
		HasFinished = true;
	}

	void Update()
	{
		float maxRotation = rotationSpeed * Time.deltaTime;

		float currentAngle = Quaternion.Angle(transform.localRotation, targetLocalRotation);
		// Limits the turn per frame: at 180 degrees per second and 0.02 s that is 3.6 degrees, so
		// a 36-degree gap slerps 0.1 of the way.
		float rotationFraction = Mathf.Clamp01(maxRotation/currentAngle);
				
		HasFinished = currentAngle <= AimThreshold;

		if(!HasFinished) {
			transform.localRotation = Quaternion.Slerp(
				transform.localRotation,
				targetLocalRotation,
				rotationFraction);
		}
		else {
			// Within the threshold the rotation snaps to the exact target.
			transform.localRotation = targetLocalRotation;
		}
	}
}
