/*
 * Clamp limits value to [min, max]; if min exceeds max, max wins, so Clamp(5, 10, 3) is 3.
 */
using System;

namespace alroVel
{
    public static class MathHelper
    {
        public static double Clamp(double value, double min, double max)
        {
            return Math.Min(Math.Max(value, min), max);
        }
    }
}
