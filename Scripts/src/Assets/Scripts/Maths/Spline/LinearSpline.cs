using System;
using System.Collections.Generic;

namespace Assets.Scripts.Maths.Spline
{
    /// <summary>
    /// Values along a time axis joined by straight lines; before the first point and after the
    /// last one the value stays at that point's value.
    /// </summary>
    public class LinearSpline
    {
        private readonly List<double> xs = new List<double>();
        private readonly List<double> ys = new List<double>();

        public int Count
        {
            get { return xs.Count; }
        }

        public double LastX
        {
            get { return xs[xs.Count - 1]; }
        }

        /// <summary>
        /// Adds a point, kept in order of x (a point at an x already held goes after it).
        /// </summary>
        public void Add(double x, double y)
        {
            var i = xs.Count;
            while (i > 0 && xs[i - 1] > x)
                i--;
            xs.Insert(i, x);
            ys.Insert(i, y);
        }

        public double GetValue(double x)
        {
            if (xs.Count == 0)
                return 0;
            if (x <= xs[0])
                return ys[0];
            for (var i = 1; i < xs.Count; i++)
            {
                if (x <= xs[i])
                    return Interpolate(i - 1, x);
            }
            return ys[ys.Count - 1];
        }

        /// <summary>
        /// Mean value over [from, to]; the value at from when the window is empty, 0 with no points.
        /// </summary>
        public double Average(double from, double to)
        {
            if (xs.Count == 0)
                return 0;
            if (to <= from)
                return GetValue(from);

            var n = xs.Count;
            double sum = 0;
            if (from < xs[0])
                sum += ys[0] * (Math.Min(to, xs[0]) - from);
            if (to > xs[n - 1])
                sum += ys[n - 1] * (to - Math.Max(from, xs[n - 1]));
            for (var i = 0; i < n - 1; i++)
            {
                var lo = Math.Max(from, xs[i]);
                var hi = Math.Min(to, xs[i + 1]);
                if (hi > lo)
                    sum += (Interpolate(i, lo) + Interpolate(i, hi)) / 2 * (hi - lo);
            }
            return sum / (to - from);
        }

        private double Interpolate(int i, double x)
        {
            var dx = xs[i + 1] - xs[i];
            if (dx <= 0)
                return ys[i + 1];
            return ys[i] + (ys[i + 1] - ys[i]) * (x - xs[i]) / dx;
        }
    }
}
