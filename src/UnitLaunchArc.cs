using UnityEngine;

/// <summary>
/// Moves a launched unit along an arc to its target. The launcher tweens DistanceToTarget
/// to 0; each value places the unit on the arc (a quadratic bezier whose start leaves the
/// straight line at the arc angle) and turns it towards the target.
/// </summary>
public class UnitLaunchArc : MonoBehaviour
{
    private Vector3 startPosition;
    private Vector3 controlPoint;
    private Vector3 targetPosition;
    private Vector3 targetWorldPosition;
    private float totalDistance;
    private float distanceToTarget;

    public float DistanceToTarget
    {
        get
        {
            return distanceToTarget;
        }
        set
        {
            distanceToTarget = Mathf.Max(0f, value);
            float t = totalDistance > Mathf.Epsilon ? 1f - distanceToTarget / totalDistance : 1f;
            transform.localPosition = GeneralHelper.QuadraticBezierV3(startPosition, controlPoint, targetPosition, t);
            if (transform.position != targetWorldPosition)
            {
                transform.LookAt(targetWorldPosition);
            }
        }
    }

    public void Initialize(Vector3 startLocalPosition, Vector3 targetLocalPosition, float arcAngle, Vector3 targetWorld)
    {
        startPosition = startLocalPosition;
        targetPosition = targetLocalPosition;
        targetWorldPosition = targetWorld;
        totalDistance = Vector3.Distance(startLocalPosition, targetLocalPosition);
        controlPoint = (startLocalPosition + targetLocalPosition) * 0.5f
            + Vector3.up * (totalDistance * 0.5f * (float)System.Math.Tan(arcAngle * Mathf.Deg2Rad));
        distanceToTarget = totalDistance;
    }
}
