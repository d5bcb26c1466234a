// Stand-in for SydenorLib.Maths.Vector3d: a plain 3D vector of the AR data.
namespace SydenorLib.Maths
{
    public struct Vector3d
    {
        public double X;
        public double Y;
        public double Z;

        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
