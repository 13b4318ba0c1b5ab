using UnityEngine;

// Packs positions, orientations and directions into the 16 bit values of replay events.
public static class SpaceQuantizer
{
    // The layout and the ring of attack cells around it: -120 to 120 on x and z.
    const float PositionExtent = (BaseLayout.MapSize * 0.5f + 1f) * BaseLayout.CellSize;

    const float PositionStep = 2f * PositionExtent / byte.MaxValue;

    const float AngleStep = 360f / 256f;

    public static ushort QuantizePosition(Vector3 localPos)
    {
        return (ushort)((QuantizeCoordinate(localPos.x) << 8) | QuantizeCoordinate(localPos.z));
    }

    public static Vector3 DequantizePosition(ushort value)
    {
        return new Vector3((value >> 8) * PositionStep - PositionExtent, 0f, (value & byte.MaxValue) * PositionStep - PositionExtent);
    }

    // Pitch and yaw in degrees, as eulerAngles gives them.
    public static ushort QuantizeOrientation(float pitch, float yaw)
    {
        return (ushort)((QuantizeAngle(pitch) << 8) | QuantizeAngle(yaw));
    }

    public static void DequantizeOrientation(ushort value, out float pitch, out float yaw)
    {
        pitch = (value >> 8) * AngleStep;
        yaw = (value & byte.MaxValue) * AngleStep;
    }

    // A unit direction, as the pitch and yaw that turn the forward axis onto it.
    public static ushort QuantizeDirection(Vector3 direction)
    {
        float horizontal = Mathf.Sqrt(direction.x * direction.x + direction.z * direction.z);
        float pitch = -Mathf.Atan2(direction.y, horizontal) * Mathf.Rad2Deg;
        float yaw = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
        return QuantizeOrientation(pitch, yaw);
    }

    public static Vector3 DequantizeDirection(ushort value)
    {
        float pitch, yaw;
        DequantizeOrientation(value, out pitch, out yaw);
        pitch *= Mathf.Deg2Rad;
        yaw *= Mathf.Deg2Rad;
        return new Vector3(Mathf.Sin(yaw) * Mathf.Cos(pitch), -Mathf.Sin(pitch), Mathf.Cos(yaw) * Mathf.Cos(pitch));
    }

    static int QuantizeCoordinate(float value)
    {
        return Mathf.Clamp(Mathf.RoundToInt((value + PositionExtent) / PositionStep), 0, byte.MaxValue);
    }

    static int QuantizeAngle(float degrees)
    {
        return Mathf.RoundToInt(degrees / AngleStep) & byte.MaxValue;
    }
}
