// Stand-in for SydenorLib.AR.ARCameraParameters: camera intrinsics of a route segment.
namespace SydenorLib.AR
{
    /// <summary>
    /// Focal length as a fraction of the image width (alpha) and height (beta); principal point as
    /// a fraction of the image (cx, cy).
    /// </summary>
    public class ARCameraParameters
    {
        public float alpha;
        public float beta;
        public float cx;
        public float cy;
    }
}
