// Stand-in for SydenorLib.Maths.UnityVectorExtensions: the conversion of SydenorLib's vectors to Unity's.
namespace SydenorLib.Maths
{
    public static class UnityVectorExtensions
    {
        public static UnityEngine.Vector3 ToUnityVector(this Vector3d vector)
        {
            return new UnityEngine.Vector3((float)vector.X, (float)vector.Y, (float)vector.Z);
        }
    }
}
