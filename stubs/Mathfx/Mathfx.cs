// Stand-in for the community script Mathfx (interpolation helpers): only Hermite, which the game calls.
using UnityEngine;

public static class Mathfx
{
    /// <summary>Eases in and out between start and end (smooth step of t).</summary>
    public static float Hermite(float start, float end, float t)
    {
        return Mathf.Lerp(start, end, t * t * (3.0f - 2.0f * t));
    }
}
