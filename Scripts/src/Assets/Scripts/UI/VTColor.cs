using UnityEngine;

namespace Assets.Scripts.UI
{
    public static class VTColor
    {
        public static readonly Color Blue = new Color(0.16f, 0.50f, 0.93f, 1f);

        /// <summary>
        /// Colours of the other riders, in the order they are handed out.
        /// </summary>
        public static readonly Color[] RiderColors =
        {
            new Color(0.91f, 0.30f, 0.24f, 1f),
            new Color(0.18f, 0.80f, 0.44f, 1f),
            new Color(0.95f, 0.77f, 0.06f, 1f),
            new Color(0.61f, 0.35f, 0.71f, 1f),
            new Color(0.90f, 0.49f, 0.13f, 1f),
            new Color(0.10f, 0.74f, 0.61f, 1f),
            new Color(0.93f, 0.36f, 0.62f, 1f),
            new Color(0.58f, 0.65f, 0.65f, 1f),
        };
    }
}
