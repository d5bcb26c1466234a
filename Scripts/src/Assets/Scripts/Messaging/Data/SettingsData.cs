using System;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// The user's settings as the desktop app sends them.
    /// </summary>
    [Serializable]
    public class SettingsData
    {
        public bool saveActivity = true;
        public bool autoPause = true;
        public CameraDistance CameraDistance = CameraDistance.Near;
        public bool videoSmooth = true;
        /// <summary>
        /// 0 (low) to 2 (high).
        /// </summary>
        public int graphicsQualityLevel = 2;
        public UnitSystem UnitSystem = UnitSystem.Metric;
    }
}
