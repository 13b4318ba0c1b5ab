/*
 * Inspector-set limits and defaults for one camera mode, which DistanceCamera reads for distance,
 * pitch, yaw, zoom, pivot offsets and the length of the transition into it.
 */
using UnityEngine;

public class CameraMode : MonoBehaviour
{
    // Distances
    [Header("Distances")]
    public float DistanceDefault;
    public float DistanceMin;
    public float DistanceMax;

    // Zooming
    [Header("Zooming")]
    public float ZoomStrength;
    public float ZoomDuration;

    // Pitch and Yaw
    [Header("Pitch")]
    public float PitchDefault;
    public float PitchMin;
    public float PitchMax;

    [Header("Yaw")]
    public float YawDefault;
    public float YawMin;
    public float YawMax;

    public float horizontalOffset;
    public float verticalOffset;

    // Mode transition duration
    [Header("Transition")]
    public float TransitionDuration = 2.0f;

}
