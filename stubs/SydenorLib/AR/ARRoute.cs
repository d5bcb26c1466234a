// Stand-in for SydenorLib.AR.ARRoute: the route of the AR data, the camera's track through the video.
using SydenorLib.Maths;

namespace SydenorLib.AR
{
    public class ARRoute
    {
        /// <summary>
        /// Per camera frame: position (route units) and rotation (Euler degrees) of the camera, and
        /// how many frames ahead objects are visible.
        /// </summary>
        public Vector3d[] CameraPositions { get; set; }
        public Vector3d[] CameraRotations { get; set; }
        public int[] Visibility { get; set; }

        /// <summary>
        /// First camera frame of each segment, and the segment's camera intrinsics.
        /// </summary>
        public int[] SlamSegments { get; set; }
        public ARCameraParameters[] CameraProjectionParameters { get; set; }

        /// <summary>
        /// Video frames before the first camera frame.
        /// </summary>
        public int VideoFrameOffset { get; set; }
        /// <summary>
        /// Height of the camera above the road (route units).
        /// </summary>
        public float CameraHeight { get; set; }
        public float RiderScale { get; set; } = 1;
        public bool LeftHanded { get; set; }
    }
}
