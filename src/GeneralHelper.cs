using System;
using UnityEngine;

/// <summary>
/// The balancing curve functions (see GraphHelper) and small helpers for time, rotation and names.
/// </summary>
public static class GeneralHelper
{
    /// <summary>
    /// The length limits of a portal (account) name.
    /// </summary>
    private const int PortalNameMinLength = 3;
    private const int PortalNameMaxLength = 20;

    /// <summary>
    /// The StringDB ids of the portal name errors: too short, too long ([LENGTH] is the limit), invalid character.
    /// </summary>
    private const int NameTooShortId = 490;
    private const int NameTooLongId = 491;
    private const int NameInvalidCharacterId = 492;

    private static readonly DateTime JavaEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);


    public static Vector2 QuadraticBezierV2(Vector2 start, Vector2 control, Vector2 stop, float t)
    {
        float u = 1f - t;
        return u * u * start + 2f * u * t * control + t * t * stop;
    }


    public static Vector3 QuadraticBezierV3(Vector3 start, Vector3 control, Vector3 stop, float t)
    {
        float u = 1f - t;
        return u * u * start + 2f * u * t * control + t * t * stop;
    }


    public static Vector2 CubicBezierV2(Vector2 start, Vector2 control1, Vector2 control2, Vector2 stop, float t)
    {
        float u = 1f - t;
        return u * u * u * start + 3f * u * u * t * control1 + 3f * u * t * t * control2 + t * t * t * stop;
    }


    /// <summary>
    /// Hermite curve from start to stop; the tangents point from start to control1 and from control2 to stop.
    /// </summary>
    public static Vector2 HermiteV2(Vector2 start, Vector2 control1, Vector2 control2, Vector2 stop, float t)
    {
        float t2 = t * t;
        float t3 = t2 * t;
        return (2f * t3 - 3f * t2 + 1f) * start + (t3 - 2f * t2 + t) * (control1 - start)
            + (-2f * t3 + 3f * t2) * stop + (t3 - t2) * (stop - control2);
    }


    /// <summary>
    /// Quarter sine from start to stop: growing, then a small change at the end.
    /// </summary>
    public static Vector2 SinusV2(Vector2 start, Vector2 stop, float t)
    {
        return new Vector2(
            start.x + (stop.x - start.x) * t,
            start.y + (stop.y - start.y) * Mathf.Sin(t * Mathf.PI * 0.5f));
    }


    /// <summary>
    /// Continuous piecewise linear function of the amount: slope 1 up to the first segment
    /// boundary, and each further segment has the slope of the previous one times the factor.
    /// </summary>
    public static float PiecewiseLinear(float[] segments, float factor, float amount)
    {
        float value = 0f;
        float start = 0f;
        float slope = 1f;
        foreach (float boundary in segments)
        {
            if (amount <= boundary)
            {
                break;
            }
            value += (boundary - start) * slope;
            start = boundary;
            slope *= factor;
        }
        return value + (amount - start) * slope;
    }


    public static float EaseIn(float t)
    {
        return t * t;
    }


    /// <summary>
    /// Returns the rotation that turns a into b, relative to a.
    /// </summary>
    public static Quaternion QuaternionDifference(Quaternion a, Quaternion b)
    {
        return Quaternion.Inverse(a) * b;
    }


    /// <summary>
    /// Sets the time to the Java timestamp (milliseconds since 1970, UTC).
    /// </summary>
    public static void DateTimeFromJavaTimestamp(ref DateTime time, long milliseconds)
    {
        time = JavaEpoch.AddMilliseconds(milliseconds);
    }


    /// <summary>
    /// Returns the localised message of what is wrong with the portal name, or null if it is valid.
    /// </summary>
    public static string GetAnyPortalNameErrorMessage(string name)
    {
        if (name == null || name.Length < PortalNameMinLength)
        {
            return StringDB.Get(NameTooShortId).Replace("[LENGTH]", PortalNameMinLength.ToString());
        }
        if (name.Length > PortalNameMaxLength)
        {
            return StringDB.Get(NameTooLongId).Replace("[LENGTH]", PortalNameMaxLength.ToString());
        }
        foreach (char c in name)
        {
            if (!char.IsLetterOrDigit(c) && c != '_' && c != '-')
            {
                return StringDB.Get(NameInvalidCharacterId);
            }
        }
        return null;
    }
}
