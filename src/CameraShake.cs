/*
 * Shakes the camera by passing a random offset that fades out to the DistanceCamera on the same
 * object every LateUpdate. Each Shake method loads a magnitude and duration preset and restarts
 * the timer; ShakeBig does nothing while WinBattleUnits.ShipsDescending is positive.
 */
using UnityEngine;

[RequireComponent(typeof(DistanceCamera))]
public class CameraShake : MonoBehaviour
{   

    public float SmallMagnitude = 0.3f;
    public float SmallDuration = 0.4f;

    public float MediumMagnitude = 0.7f;
    public float MediumDuration = 0.7f;

    public float BigMagnitude =0.7f;
    public float BigDuration = 0.7f;

    public float PlanetMagnitude = 0.7f;
    public float PlanetDuration = 0.7f;

    float timer = 0f;
    float magnitude = 0.1f;
    float duration = 2.0f;
    bool shake = false;
    DistanceCamera distanceCamera;

    public static CameraShake ActiveInstance { get; private set; }

    void Awake()
    {
        distanceCamera = GetComponent<DistanceCamera>();
        ActiveInstance = this;
    }

    public void ShakeSmall()
    {   
        magnitude = SmallMagnitude;
        duration = SmallDuration;
        shake = true;
        timer = 0f;
    }

    public void ShakeMedium()
    {
        magnitude = MediumMagnitude;
        duration = MediumDuration;
        shake = true;
        timer = 0f;
    }

    public void ShakeBig()
    {
        if (WinBattleUnits.ShipsDescending > 0)
        {
            Debug.Log("NOPE, "+WinBattleUnits.ShipsDescending);
            return;
        }
        magnitude = BigMagnitude;
        duration = BigDuration;
        shake = true;
        timer = 0f;
    }

    public void ShakePlanet()
    {
        magnitude = PlanetMagnitude;
        duration = PlanetDuration;
        shake = true;
        timer = 0f;
    }

    void LateUpdate()
    {        
        if (shake)
        {
            // Each axis gets a random value within ±magnitude, which is then multiplied by
            // magnitude × remaining time. For magnitude 0.3 and duration 0.4, after 0.1 s the
            // scale is 0.3 × 0.3 = 0.09, so the shake fades linearly.
            Vector3 shakeOffset = new Vector3(Random.Range(-magnitude, magnitude), Random.Range(-magnitude, magnitude), Random.Range(-magnitude, magnitude));
            timer += Time.deltaTime;
            if (timer >= duration)
            {
                // Clamping the timer makes the last frame's decay exactly zero, so the offset left
                // on the camera after shaking is the zero vector.
                timer = duration;
                shake = false;
            }
            float decay = magnitude * (duration - timer);
            shakeOffset *= decay;
            distanceCamera.SetOffset(shakeOffset);

        }
    }
}
