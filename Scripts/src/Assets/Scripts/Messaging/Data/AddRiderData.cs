using System;
using Assets.Scripts.Riders;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// A local rider joining the ride, with the files the activity is written to.
    /// </summary>
    [Serializable]
    public class AddRiderData
    {
        public int userId;
        public string name;
        public Sex sex;
        public float weight;
        public float bikeWeight;
        /// <summary>
        /// Functional threshold power (watts) and maximum heart rate, for zones and power metrics.
        /// </summary>
        public float ftp;
        public float maxHeartRate;
        /// <summary>
        /// Route distance (metres) the rider starts at.
        /// </summary>
        public float initialDistance;

        public string mainTrainingFilePath;
        public string warmupFilePath;
        public string cooldownFilePath;
    }
}
