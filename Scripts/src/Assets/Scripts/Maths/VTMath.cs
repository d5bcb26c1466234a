namespace Assets.Scripts.Maths
{
    public static class VTMath
    {
        /// <summary>
        /// The value at x on the line through (x1, y1) and (x2, y2); beyond the two points the line
        /// goes on. x1 must differ from x2.
        /// </summary>
        public static float Lerp(float x1, float y1, float x2, float y2, float x)
        {
            return y1 + (y2 - y1) * (x - x1) / (x2 - x1);
        }
    }
}
