// Stand-in for the Unity engine (UnityEngine): Mathf, float helpers as Unity computes them.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float Rad2Deg = 57.29578f;

        public static float Max(float a, float b)
        {
            return a > b ? a : b;
        }

        public static float Min(float a, float b)
        {
            return a < b ? a : b;
        }

        // Unlike Math.Clamp, a minimum above the maximum is no error: the minimum is checked first.
        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
            {
                return min;
            }
            if (value > max)
            {
                return max;
            }
            return value;
        }

        public static float Atan(float f)
        {
            return (float)Math.Atan(f);
        }

        // Halves go to the even number, as Math.Round does.
        public static float Round(float f)
        {
            return (float)Math.Round(f);
        }

        // t is clamped to [0, 1].
        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp(t, 0, 1);
        }
    }
}
