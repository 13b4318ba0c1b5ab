// Stands in for HOTween's EaseType (Holoville.HOTween) and the ease curves: the eases the scripts name, and HOTween's default EaseOutQuad.
using System;

namespace Holoville.HOTween
{
    public enum EaseType
    {
        EaseOutQuad,
        EaseInCubic,
        EaseOutCubic,
        EaseInOutCubic,
        EaseInOutQuint,
        EaseInOutCirc,
        EaseInOutExpo,
        EaseOutBack,
    }

    internal static class Ease
    {
        // Eased progress for linear progress t in [0, 1].
        internal static float Apply(EaseType type, float t)
        {
            switch (type)
            {
                case EaseType.EaseInCubic: return t * t * t;
                case EaseType.EaseOutCubic: return 1 - Pow(1 - t, 3);
                case EaseType.EaseInOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - Pow(-2 * t + 2, 3) / 2;
                case EaseType.EaseInOutQuint: return t < 0.5f ? 16 * Pow(t, 5) : 1 - Pow(-2 * t + 2, 5) / 2;
                case EaseType.EaseInOutCirc:
                    return t < 0.5f ? (1 - (float)Math.Sqrt(1 - 4 * t * t)) / 2 : ((float)Math.Sqrt(1 - Pow(-2 * t + 2, 2)) + 1) / 2;
                case EaseType.EaseInOutExpo:
                    if (t <= 0 || t >= 1) return t <= 0 ? 0 : 1;
                    return t < 0.5f ? Pow(2, 20 * t - 10) / 2 : (2 - Pow(2, -20 * t + 10)) / 2;
                case EaseType.EaseOutBack:
                    const float s = 1.70158f;
                    return 1 + (s + 1) * Pow(t - 1, 3) + s * Pow(t - 1, 2);
                default: return 1 - (1 - t) * (1 - t);
            }
        }

        static float Pow(float x, float p) { return (float)Math.Pow(x, p); }
    }
}
