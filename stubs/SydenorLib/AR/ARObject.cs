// Stand-in for SydenorLib.AR.ARObject: an object of an AR route (a gate or barricade by the road).
using SydenorLib.Maths;

namespace SydenorLib.AR
{
    public class ARObject
    {
        public ARObjectTypeId ObjectTypeId { get; set; }
        /// <summary>
        /// Route metres at which the object stands.
        /// </summary>
        public float Distance { get; set; }
        /// <summary>
        /// Frames before it is reached that the object shows; 0 leaves it to the route.
        /// </summary>
        public float ManualVisibility { get; set; }
        public Vector3d Scale { get; set; }
        public Vector3d PositionOffset { get; set; }
        public Vector3d RotationOffset { get; set; }
        public string CustomUrl { get; set; }
    }
}
