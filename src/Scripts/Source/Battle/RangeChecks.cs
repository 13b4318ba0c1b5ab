using UnityEngine;

/// <summary>
/// Provides range means and methods.
/// </summary>
public static class RangeChecks
{
	#region Segment Algorithms
	/// <summary>
	/// Returns full intersection information between two segments.
	/// </summary>
	/// <param name="begin0"></param>
	/// <param name="end0"></param>
	/// <param name="begin1"></param>
	/// <param name="end1"></param>
	/// <param name="intersection"></param>
	/// <returns></returns>
	public static bool SegmentSegmentIntersection(Vector2 begin0, Vector2 end0, Vector2 begin1, Vector2 end1, ref Vector2 intersection)
	{
		Vector2 v1 = end0 - begin0;
		Vector2 v2 = end1 - begin1;
		// 2D cross product of the two directions; zero means the segments are parallel.
		float d = v1.x * v2.y - v2.x * v1.y;

		// The segments are parallel.
		if (Mathf.Abs(d) <= Mathf.Epsilon)
			return false;

		Vector2 diffv = begin0 - begin1;
		float cxU1 = v1.x * diffv.y - diffv.x * v1.y;
		float cxU2 = v2.x * diffv.y - diffv.x * v2.y;

		// The segments are collinear.
		if ((Mathf.Abs(cxU1) <= Mathf.Epsilon) && (Mathf.Abs(cxU2) <= Mathf.Epsilon))
			return false;

		// After scaling, cxU1 is the parameter along the second segment and cxU2 along the first;
		// both must lie in [0, 1], so touching endpoints count as hits.
		float recip = 1.0f / d;
		cxU1 *= recip;

		// The intersection is not on the second segment.
		if ((cxU1 < 0.0f) || (cxU1 > 1.0f))
			return false;

		cxU2 *= recip;

		// The intersection is not on the first segment.
		if ((cxU2 < 0.0f) || (cxU2 > 1.0f))
			return false;

		// The hit is begin0 + v1 * t, with t the parameter along the first segment.
		intersection = v1;
		intersection *= cxU2;
		intersection += begin0;

		return true;
	}

	/// <summary>
	/// Returns full intersection information between a segment and a circle.
	/// </summary>
	/// <param name="begin"></param>
	/// <param name="end"></param>
	/// <param name="origin"></param>
	/// <param name="radius"></param>
	/// <param name="intersection"></param>
	/// <returns></returns>
	public static bool SegmentCircleIntersection(Vector2 begin, Vector2 end, Vector2 origin, float radius, ref Vector2 intersection)
	{
		Vector2 m = begin - origin;
		Vector2 d = end - begin;
		float t = d.magnitude;

		d.Normalize();

		// c > 0 means begin lies outside the circle; b is the projection of the offset from the
		// centre onto the unit direction.
		float c = Vector2.Dot(m, m) - (radius * radius);
		float b = Vector2.Dot(m, d);

		// Exit if line is outside circle (c > 0) and pointing away from circle (b > 0)
		if (c > 0.0f && b > 0.0f)
			return false;

		float discriminant = b * b - c;

		// A negative value means ray missed sphere.
		if (discriminant < 0.0f)
			return false;

		float tIntersection = -b - Mathf.Sqrt(discriminant);

		// The segment ends before it reaches the circle.
		if (tIntersection > t)
			return false;

		// When begin is already inside the circle, the entry distance is negative and the clamp
		// returns begin itself.
		tIntersection = Mathf.Clamp(tIntersection, 0, t);

		// Since the intersection is the point from `begin` in the range `d`.
		intersection = begin + (d * tIntersection);

		return true;
	}

	/// <summary>
	/// Returns full intersection information between a segment and a rectangle.
	/// </summary>
	/// <param name="begin"></param>
	/// <param name="end"></param>
	/// <param name="origin"></param>
	/// <param name="extents"></param>
	/// <param name="intersection"></param>
	/// <returns></returns>
	public static bool SegmentRectangleIntersection(Vector2 begin, Vector2 end, Vector2 origin, Vector2 extents, ref Vector2 intersection)
	{
		// Extents are half-sizes here; the corners run around the rectangle in order, so
		// neighbours modulo 4 form its four edges.
		Vector2[] points =
		{
				new Vector2(origin.x + extents.x, origin.y + extents.y),
				new Vector2(origin.x + extents.x, origin.y - extents.y),
				new Vector2(origin.x - extents.x, origin.y - extents.y),
				new Vector2(origin.x - extents.x, origin.y + extents.y)
		};

		Vector2 i = Vector2.zero;
		float dist;

		bool hasIntersected = false;
		float closestDist = float.MaxValue;
		Vector2 closestPoint = Vector2.zero;

		int a, b;
		// Needs an active grid; the offset only moves the debug lines into world space.
		Vector3 offset = BattleGrid.ActiveInstance.transform.position;

		// Debug the segment.
		Debug.DrawLine(
				offset + new Vector3(begin.x, 0, begin.y),
				offset + new Vector3(end.x, 0, end.y),
				Color.black,
				0
		);

		for (int j = 0, len = points.Length; j <= len; j++)
		{
			a = j % len;
			b = (j + 1) % len;

			if (SegmentSegmentIntersection(begin, end, points[a], points[b], ref i))
			{
				hasIntersected = true;
				// Squared distance is enough for the comparison; the hit nearest begin, which is
				// the entry side, wins.
				dist = (i - begin).sqrMagnitude;

				if (dist < closestDist)
				{
					closestDist = dist;
					closestPoint = i;
				}

				Debug.DrawLine(
						offset + new Vector3(points[a].x, 0, points[a].y),
						offset + new Vector3(points[b].x, 0, points[b].y),
						Color.green,
						0
				);
			}
			else
			{
				Debug.DrawLine(
						offset + new Vector3(points[a].x, 0, points[a].y),
						offset + new Vector3(points[b].x, 0, points[b].y),
						Color.red,
						0
				);
			}
		}

		if (hasIntersected)
		{
			intersection = closestPoint;
		}

		return hasIntersected;
	}
	#endregion

	/// <summary>
	/// Returns true if the query position or circle is within the target position's bounds, sort of.
	/// </summary>
	/// <param name="queryRadius"></param>
	/// <param name="queryPosition"></param>
	/// <param name="targetPosition"></param>
	/// <param name="targetExtents"></param>
	/// <returns></returns>
	public static bool IsInsideXZ(float queryRadius, Vector3 queryPosition, Vector3 targetPosition, Vector3 targetExtents)
	{
		bool shouldAnnihilate = false;
		// Extents are full sizes here and get halved. A cheap box test comes first, then the exact
		// distance from the circle to the rectangle.
		Vector2 distanceAbs = new Vector2(Mathf.Abs(queryPosition.x - targetPosition.x), Mathf.Abs(queryPosition.z - targetPosition.z));
		float extX = targetExtents.x * .5f;
		float extZ = targetExtents.z * .5f;

		// In this specific, high level of abstraction, circles are close enough to rectangles.
		bool annihilationPossible = distanceAbs.x <= queryRadius + extX && distanceAbs.y <= queryRadius + extZ;

		if (annihilationPossible)
		{
			distanceAbs.x -= extX;
			distanceAbs.y -= extZ;

			if (distanceAbs.x < 0)
				distanceAbs.x = 0;

			if (distanceAbs.y < 0)
				distanceAbs.y = 0;

			// Half-extent 5, radius 3: at dx = dz = 7 the remainder is (2,2), 8 <= 9, so inside;
			// at 8 and 8 the remainder is (3,3), 18 > 9, so the corner is excluded.
			shouldAnnihilate = distanceAbs.sqrMagnitude <= queryRadius * queryRadius;
		}

		return shouldAnnihilate;
	}

	/// <summary>
	/// Returns the closest point, constrained by range!, to a rectangle.
	/// </summary>
	/// <param name="range">Constrain to this range.</param>
	/// <param name="position">The reference position.</param>
	/// <param name="targetPosition">The rectangle position.</param>
	/// <param name="targetExtents">The rectangle dimensions.</param>
	/// <returns>The closest point from the reference.</returns>
	public static Vector3 ClosestPointToRectangleXZ(float range, Vector3 position, Vector3 targetPosition, Vector3 targetExtents)
	{
		// Extents are half-sizes here. Zero extents skip the rectangle step, and the target is
		// treated as a point.
		Vector3 safePoint = targetPosition - position;

		// Ignore vertical space...
		safePoint.y = 0;

		// Calculate closest point to a rectangle...
		if (targetExtents.x > 0 && targetExtents.z > 0)
		{
			// Fold into the positive quadrant, take off the half-size, clamp at zero, then restore
			// the signs; this gives the vector to the nearest rectangle point.
			float componentX = safePoint.x;
			float componentZ = safePoint.z;
			float mulX = 1;
			float mulZ = 1;

			if (componentX < 0)
			{
				componentX = -componentX;
				mulX = -mulX;
			}

			if (componentZ < 0)
			{
				componentZ = -componentZ;
				mulZ = -mulZ;
			}

			/*
			* The issue with directly using floor() or ceil() is that it makes the
			* values non-zero when they need to be, so we'll do this instead.
			*/
			componentX -= targetExtents.x;
			componentZ -= targetExtents.z;

			if (componentX < 0)
				componentX = 0;

			if (componentZ < 0)
				componentZ = 0;

			safePoint.x = componentX * mulX;
			safePoint.z = componentZ * mulZ;
		}

		// The vector is shortened by range: 10 away with half-size 3 and range 4 moves 3 toward
		// the target. When already in range it stays put.
		float distLeft = safePoint.magnitude - range;

		if (distLeft < 0)
			distLeft = 0;

		safePoint.Normalize();
		safePoint *= distLeft;

		return safePoint + position;
	}

	/// <summary>
	/// Returns the projected point on a rectangle from a reference point.
	/// North is by default, X+ and south is X- while west is Z+ and east is Z-.
	/// </summary>
	/// <param name="referencePosition">The reference position.</param>
	/// <param name="targetPosition">The rectangle position.</param>
	/// <param name="targetExtents">The rectangle dimensions.</param>
	/// <returns>The projected position.</returns>
	public static Vector3 ProjectOnRectangleXZ(Vector3 referencePosition, Vector3 targetPosition, Vector3 targetExtents)
	{
		Vector2 direction = new Vector2(referencePosition.x - targetPosition.x, referencePosition.z - targetPosition.z);

		direction.Normalize();

		Vector3 result = targetPosition;
		// Comparing |dx|/ex with |dz|/ez by cross-multiplying picks the face the ray from the
		// centre exits through.
		float vx = Mathf.Abs(direction.x * targetExtents.z);
		float vz = Mathf.Abs(direction.y * targetExtents.x);
		Vector2 dist2 = new Vector2(direction.x, direction.y);
		// A length of ex + ez always reaches the chosen face, since that face lies at most
		// sqrt(ex² + ez²) away along the ray.
		dist2 *= (targetExtents.x + targetExtents.z);
		Vector2 a, b;
		Vector2 p0 = dist2;

		if (vx >= vz)
		{
			if (vx > 0)
			{
				float x = targetExtents.x;
				float xSigned = direction.x >= 0 ? x : -x;
				a = new Vector2(xSigned, targetExtents.z);
				b = a;
				b.y = -b.y;
			}
			else
			{
				// The reference sits on the centre, so there is no direction and the centre is
				// returned.
				return result;
			}
		}
		else
		{
			if (vz > 0)
			{
				float z = targetExtents.z;
				float zSigned = direction.y >= 0 ? z : -z;
				a = new Vector2(targetExtents.x, zSigned);
				b = a;
				b.x = -b.x;
			}
			else
			{
				return result;
			}
		}

		Debug.DrawLine(
				targetPosition + new Vector3(a.x, 0, a.y),
				targetPosition + new Vector3(b.x, 0, b.y),
				Color.red,
				0,
				false
		);

		// The test runs in the rectangle's local XZ; on a miss the result stays at the centre.
		if (SegmentSegmentIntersection(Vector2.zero, dist2, a, b, ref p0))
		{
			result.x += p0.x;
			result.z += p0.y;

			Debug.DrawLine(
					targetPosition,
					targetPosition + new Vector3(dist2.x, 0, dist2.y),
					Color.green,
					0,
					false
			);
		}
		else
		{
			Debug.LogWarning("A position could not be projected onto a rectangle due to an intersection mismatch! Returning the default position. (Sam K.)");
			Debug.DrawLine(
					targetPosition,
					targetPosition + new Vector3(dist2.x, 0, dist2.y),
					Color.yellow,
					0,
					false
			);
		}

		return result;
	}

	/// <summary>
	/// Returns the projected point on a rectangle from a reference point, within range.
	/// North is by default, X+ and south is X- while west is Z+ and east is Z-.
	/// </summary>
	/// <param name="range">The cap on the projection distance.</param>
	/// <param name="referencePosition">The reference position.</param>
	/// <param name="targetPosition">The rectangle position.</param>
	/// <param name="targetExtents">The rectangle dimensions.</param>
	/// <returns>The projected position.</returns>
	public static Vector3 ProjectRangedOnRectangleXZ(float range, Vector3 referencePosition, Vector3 targetPosition, Vector3 targetExtents)
	{
		Vector3 v0 = referencePosition - targetPosition;

		v0.y = 0;
		v0.Normalize();
		// Pushes the projected point outward by range, away from the rectangle toward the
		// reference.
		v0 *= range;

		Vector3 result = v0 + ProjectOnRectangleXZ(referencePosition, targetPosition, targetExtents);

		return result;
	}

	/// <summary>
	/// Returns a position on the rectangle that was intersected by the segment.
	/// </summary>
	/// <param name="referenceBegin"></param>
	/// <param name="referenceEnd"></param>
	/// <param name="origin"></param>
	/// <param name="extents"></param>
	/// <param name="intersection"></param>
	/// <returns></returns>
	public static bool IntersectWithRectangleXZ(Vector3 referenceBegin, Vector3 referenceEnd, Vector3 origin, Vector3 extents, ref Vector3 intersection)
	{
		Vector2 result = Vector2.zero;

		if (SegmentRectangleIntersection(new Vector2(referenceBegin.x, referenceBegin.z), new Vector2(referenceEnd.x, referenceEnd.z), new Vector2(origin.x, origin.z), new Vector2(extents.x, extents.z), ref result))
		{
			intersection.x = result.x;
			// The test runs in XZ only, so the height is taken from the rectangle.
			intersection.y = origin.y;
			intersection.z = result.y;

			return true;
		}

		return false;
	}

	/// <summary>
	/// Returns a position on the rectangle that was intersected by the segment and within range.
	/// </summary>
	/// <param name="range"></param>
	/// <param name="referenceBegin"></param>
	/// <param name="referenceEnd"></param>
	/// <param name="origin"></param>
	/// <param name="extents"></param>
	/// <param name="intersection"></param>
	/// <returns></returns>
	public static bool IntersectRangedWithRectangleXZ(float range, Vector3 referenceBegin, Vector3 referenceEnd, Vector3 origin, Vector3 extents, ref Vector3 intersection)
	{
		Vector2 beginInt = new Vector2(referenceBegin.x, referenceBegin.z), result = Vector2.zero;

		if (SegmentRectangleIntersection(beginInt, new Vector2(referenceEnd.x, referenceEnd.z), new Vector2(origin.x, origin.z), new Vector2(extents.x, extents.z), ref result))
		{
			Vector2 diff = beginInt - result;

			diff.Normalize();
			// Steps back from the hit toward begin by range.
			diff *= range;
			result += diff;
			intersection.x = result.x;
			intersection.y = origin.y;
			intersection.z = result.y;

			return true;
		}

		return false;
	}

	/// <summary>
	/// Returns a position on the sphere that was intersected by the segment.
	/// Do not use this outside of seerching for a point to display a beam's ending.
	/// </summary>
	/// <param name="begin"></param>
	/// <param name="end"></param>
	/// <param name="origin"></param>
	/// <param name="radius"></param>
	/// <param name="intersection"></param>
	/// <returns></returns>
	public static bool SegmentSphereIntersection(Vector3 begin, Vector3 end, Vector3 origin, float radius, ref Vector3 intersection)
	{
		Vector3 m = begin - origin;
		Vector3 d = end - begin;
		float t = d.magnitude;

		d.Normalize();

		float c = Vector3.Dot(m, m) - (radius * radius);
		float b = Vector3.Dot(m, d);

		// Exit if line is outside circle (c > 0) and pointing away from circle (b > 0)
		if (c > 0.0f && b > 0.0f)
			return false;

		float discriminant = b * b - c;

		// A negative value means ray missed sphere.
		if (discriminant < 0.0f)
			return false;

		float tIntersection = -b - Mathf.Sqrt(discriminant);

		// The segment ends before it reaches the sphere.
		if (tIntersection > t)
			return false;

		tIntersection = Mathf.Clamp(tIntersection, 0, t);

		// Since the intersection is the point from `begin` in the range `d`.
		intersection = begin + (d * tIntersection);

		return true;
	}

	/// <summary>
	/// Returns the closest point to a box from a reference point.
	/// </summary>
	/// <param name="collider"></param>
	/// <param name="referencePoint"></param>
	/// <returns></returns>
	public static Vector3 ClosestPointToBoxCollider(BoxCollider collider, Vector3 referencePoint)
	{
		// BoxCollider.size is a full size, so it is halved into extents; center is the local
		// offset.
		return RangeChecks.ClosestPointToBox(collider.transform, collider.size * .5f, collider.center, referencePoint);
	}

	/// <summary>
	/// I would say 'this is a better way of ClosestPointOnBounds,' but I've already lost ~2 hours. 8'(
	/// </summary>
	/// <param name="boxTransform"></param>
	/// <param name="boxExtents"></param>
	/// <param name="boxCenterOffset"></param>
	/// <param name="referencePoint"></param>
	/// <returns></returns>
	public static Vector3 ClosestPointToBox(Transform boxTransform, Vector3 boxExtents, Vector3 boxCenterOffset, Vector3 referencePoint)
	{
		// Working in the box's local space handles its rotation and scale; a point already inside
		// comes back unchanged.
		Vector3 localPoint = boxTransform.InverseTransformPoint(referencePoint) - boxCenterOffset;

		localPoint.x = Mathf.Clamp(localPoint.x, -boxExtents.x, boxExtents.x);
		localPoint.y = Mathf.Clamp(localPoint.y, -boxExtents.y, boxExtents.y);
		localPoint.z = Mathf.Clamp(localPoint.z, -boxExtents.z, boxExtents.z);

		return boxTransform.TransformPoint(localPoint + boxCenterOffset);
	}

	/// <summary>
	/// Returns the projected point on a box from a reference point.
	/// Took me DAHMN near freakin FOREVER to do, considering all this math confuses me a bit...
	/// </summary>
	/// <param name="boxTransform"></param>
	/// <param name="boxExtents"></param>
	/// <param name="boxCenterOffset"></param>
	/// <param name="referencePoint"></param>
	/// <returns></returns>
	public static Vector3 ProjectPointOnBox(Transform boxTransform, Vector3 boxExtents, Vector3 boxCenterOffset, Vector3 referencePoint)
	{
		Vector3 localPoint = boxTransform.InverseTransformPoint(referencePoint) - boxCenterOffset;

		localPoint.Normalize();
		// Scales the direction so its largest axis-to-extent ratio is 1, which puts it on the
		// surface. Extents (2,1,1) along +x give ratio 0.5 and a point at x = 2. Epsilon sends a
		// zero direction to the centre.
		localPoint /= Mathf.Max(Mathf.Epsilon, Mathf.Abs(localPoint.x / boxExtents.x), Mathf.Abs(localPoint.y / boxExtents.y), Mathf.Abs(localPoint.z / boxExtents.z));

		return boxTransform.TransformPoint(localPoint + boxCenterOffset);
	}
}
