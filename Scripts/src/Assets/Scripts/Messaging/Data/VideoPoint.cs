using System;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// A video frame and the route distance (metres) the camera is at in it.
    /// </summary>
    [Serializable]
    public class VideoPoint
    {
        public float frame;
        public float distance;
    }
}
