using System;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// The route to ride: its profile, its video and the kind of ride.
    /// </summary>
    [Serializable]
    public class SetRouteData
    {
        public int routeId;
        public string title;
        /// <summary>
        /// The profile, in order of distance; the last point's distance is the route length.
        /// </summary>
        public RoutePoint[] points;

        public VideoPoint[] videoPoints;
        public string videoUrl;
        public bool useOpticalFlow;
        /// <summary>
        /// Asset bundle holding the route scene, or AR data file.
        /// </summary>
        public string routeAssetFilePath;

        public bool race;
        public int onlineRaceId;
        /// <summary>
        /// UTC, "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public string onlineRaceStart;
    }
}
