using System;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// A point of the route profile: metres from the start, WGS84 position, altitude in metres.
    /// </summary>
    [Serializable]
    public class RoutePoint
    {
        public float distance;
        public double latitude;
        public double longitude;
        public float altitude;
    }
}
