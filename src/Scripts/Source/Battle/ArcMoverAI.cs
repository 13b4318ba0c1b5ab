/*
 * Moves the object along a quadratic Bezier arc from its local position at the time of Initialize
 * to a given destination. Initialize must run before Update so the points and distances are set.
 * On arrival the object snaps to the destination, this component disables itself, and the damage
 * module is enabled if one is assigned.
 */
using System;
using UnityEngine;

/// <summary>
/// AI for a projectile that follows an arc path to its target.
/// </summary>
public sealed class ArcMoverAI : MonoBehaviour
{
	[Tooltip("The AI module to activate when the entity needs to damage things on arrival.")]
	[SerializeField]
	private DamagerAI DamageAndDespawn;

	[SerializeField]
	private float projectileSpeed;

	[SerializeField]
	private float controlPointHeight;

	[SerializeField, Range(0.0f, 1.0f)]
	private float controlPointNudgeFactor = 0.5f;

	private Vector3 startPoint = Vector3.zero, stopPoint = Vector3.zero, controlPoint = Vector3.zero;

	private float distanceLeft, totalDistanceRec;

	public void Initialize(Vector3 destination)
	{
		startPoint = transform.localPosition;
		stopPoint = destination;
		controlPoint = Vector3.Lerp(startPoint, stopPoint, controlPointNudgeFactor);
		controlPoint += transform.up * controlPointHeight;
		distanceLeft = Vector3.Distance(stopPoint, startPoint);

		if (distanceLeft > Mathf.Epsilon)
		{
			// Turns distance left into the curve parameter: with 10 units total and 4 left, t is 1
			// - 4 * 0.1 = 0.6.
			totalDistanceRec = 1.0f / distanceLeft;
		}
		else
		{
			// A near-zero path makes t about 1 at once, so the first Update arrives.
			totalDistanceRec = 1.0f;
		}
	}

	private void Update()
	{
		bool hasArrived = false;
		float distMul = projectileSpeed;

		// Progress is measured along the straight line, not the curve.
		distanceLeft = Mathf.Max(0, distanceLeft - distMul * Time.deltaTime);

		Vector3 value = GeneralHelper.QuadraticBezierV3(startPoint, controlPoint, stopPoint, 1.0f - (distanceLeft * totalDistanceRec));

		if (!hasArrived)
		{
			bool arrivedToTarget = distanceLeft <= 0.0f;

			if (arrivedToTarget)
			{
				hasArrived = true;
				transform.localPosition = stopPoint;
			}
			else
			{
				transform.localPosition = value;
			}
		}

		if (hasArrived)
		{
			enabled = false;

			if (DamageAndDespawn != null)
				DamageAndDespawn.enabled = true;
		}
	}
}
