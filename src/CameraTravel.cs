/*
 * Flies the object out to travelPosition along a quadratic Bézier and back again, with
 * DistanceCamera turned off the whole time. StartTravel records the start point and begins the
 * outbound leg. When factor reaches 1, Update starts the return leg from the point that mirrors
 * travelPosition on x and z, curving through -travelPosition + controlPoint at controlPoint's
 * height. On arrival at the start point it turns DistanceCamera back on.
 */
using UnityEngine;

public class CameraTravel: MonoBehaviour
{
	public float speed = 1;
	
	public Vector3 travelPosition;
	public Vector3 controlPoint;
    Vector3 originalPosition = Vector3.zero;
    Vector3 nextposition = Vector3.zero;
    Vector3 previousPosition = Vector3.zero;
	float factor;
	bool isTraveling;
    bool isGoingBack;
    Vector3 currentControlPoint;

	void Start()
	{
	}

	void Update()
	{	
		if (isTraveling)
		{
            // On the return leg the curve runs from the start point to the mirrored point, and it
            // is sampled with 1 - factor.
            if (isGoingBack) {
                float easedFactor = GeneralHelper.EaseIn(1.0f - factor);
                transform.position = GeneralHelper.QuadraticBezierV3(nextposition, currentControlPoint, previousPosition, easedFactor);

            } else
            {
                float easedFactor = GeneralHelper.EaseIn(factor);
                transform.position = GeneralHelper.QuadraticBezierV3(previousPosition, currentControlPoint, nextposition, easedFactor);
            }
			// speed counts legs per second; at speed 1 each leg lasts about one second. The clamp
			// makes the check for exactly 1 reachable.
			factor += (Time.deltaTime * speed);

			factor = Mathf.Clamp(factor, 0, 1);
			if (factor == 1)
			{
                if (isGoingBack)
                {
                    isTraveling = false;
                    GetComponent<DistanceCamera>().enabled = true;
                }
                else
                {
                    isGoingBack = true;
                    nextposition = originalPosition;
                    previousPosition = MirrorPosition(travelPosition);
                    currentControlPoint = -travelPosition + controlPoint;
                    currentControlPoint.y = controlPoint.y;
                    // The view jumps from travelPosition to the mirrored point before the return
                    // leg starts.
                    transform.position = previousPosition;
                    factor = 0;
                }
				
			}
		}
	}

    public void StartTravel()
    {
        factor = 0;
        isGoingBack = false;
        isTraveling = true;
        originalPosition = transform.position;
        previousPosition = originalPosition;
        nextposition = travelPosition;
        currentControlPoint = controlPoint;
        // DistanceCamera rewrites the local position each LateUpdate, so it has to be off for this
        // script's position to hold.
        GetComponent<DistanceCamera>().enabled = false;
    }

    private Vector3 MirrorPosition(Vector3 position)
    {
        Vector3 mirrored = position;
        mirrored.x *= -1;
        mirrored.z *= -1;
        return mirrored;
    }
}
