/*
 * Every initialized instance sits in one shared static list, and overlapping pairs are pushed
 * apart on the XZ plane. UpdateForces has to run before the instances' Update calls. It refreshes
 * the cached positions, clears the forces, then splits each pair's overlap between the two. Each
 * Update then moves its object along the force it gathered, at most move speed times speed factor
 * times frame time.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// AI for avoiding other similar components.
/// </summary>
public sealed class AvoidanceAI : MonoBehaviour
{
	private static readonly List<AvoidanceAI> all = new List<AvoidanceAI>(45);

	private BattleState battleState;
	private float avoidanceRadius;
	private Vector2 positionXZ = Vector2.zero, avoidanceForceXZ = Vector2.zero;

	public void Initialize(BattleState battleState)
	{
		this.battleState = battleState;

		// Calling Initialize again on the same instance refreshes its data without adding it to
		// the list twice.
		if (!all.Contains(this))
		{
			all.Add(this);
		}

		avoidanceForceXZ = Vector2.zero;

		avoidanceRadius = battleState.AvoidanceRadius;
	}

	public void Deinitialize()
	{
		int index = all.IndexOf(this);

		if (index >= 0)
		{
			all.RemoveAt(index);
		}
	}

	public static void Clear()
	{
		all.Clear();
	}

	public static void UpdateForces()
	{
		int len = all.Count;
		int lenL = len - 1;
		Vector2 currentPosition;
		float currentRadius;
		int i, j;
		AvoidanceAI a, b;
		Vector2 posDiff;

		for (i = 0; i < len; ++i)
		{
			a = all[i];
			a.positionXZ.x = a.transform.localPosition.x;
			a.positionXZ.y = a.transform.localPosition.z;
			a.avoidanceForceXZ = Vector3.zero;
		}

		// Each unordered pair is visited once, and both members are updated together.
		for (i = 0; i < lenL; ++i)
		{
			a = all[i];
			currentPosition = a.positionXZ;
			currentRadius = a.avoidanceRadius;

			for (j = i + 1; j < len; ++j)
			{
				b = all[j];

				float radDiff;

				posDiff = b.positionXZ;
				posDiff -= currentPosition;
				radDiff = currentRadius + b.avoidanceRadius;

				float mag = posDiff.sqrMagnitude;

				if (mag < radDiff * radDiff)
				{
					mag = Mathf.Sqrt(mag);

					if (mag > 0)
					{
						posDiff /= mag;
					}
					else
					{
						// When two positions coincide there is no direction to push along, so a's
						// right vector is used instead.
						posDiff = new Vector2(a.transform.right.x, a.transform.right.z);
					}

					// Each side takes half the overlap. For example, radii 2 and 3 at distance 4
					// give an overlap of 1, so each is pushed 0.5 apart.
					mag = (radDiff - mag) * .5f;
					posDiff *= mag;

					a.avoidanceForceXZ -= posDiff;
					b.avoidanceForceXZ += posDiff;
				}
			}
		}
	}

	private void Update()
	{
		float moveSpeed = battleState.MoveSpeed * battleState.SpeedFactor * Time.deltaTime;

		Vector2 dirXZ = avoidanceForceXZ;
		float dirMag = dirXZ.magnitude;

		dirXZ.Normalize();

		float moveAmount;

		// The step is capped at the force's length, so the object never moves past the separation
		// it needs.
		if (moveSpeed > dirMag)
		{
			moveAmount = dirMag;
		}
		else
		{
			moveAmount = moveSpeed;
		}

		dirXZ *= moveAmount;

		Vector3 result = transform.localPosition;

		result.x += dirXZ.x;
		result.z += dirXZ.y;

		transform.localPosition = result;
	}
}
