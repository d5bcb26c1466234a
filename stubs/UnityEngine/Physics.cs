// Stand-in for the Unity engine (UnityEngine): Physics.Raycast against the colliders of the active game
// objects; Ray and RaycastHit.
namespace UnityEngine
{
    public static class Physics
    {
        // The nearest collider within maxDistance whose game object's layer is in layerMask.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            bool hit = false;
            float nearest = maxDistance;
            foreach (var collider in EngineLoop.ActiveComponents<Collider>())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }
                if (collider.Intersect(ray, out var distance) && distance <= nearest)
                {
                    nearest = distance;
                    hitInfo = new RaycastHit(collider.transform);
                    hit = true;
                }
            }
            return hit;
        }
    }

    public struct Ray
    {
        // The direction is normalized, as in Unity.
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; }

        public Vector3 direction { get; }
    }

    public struct RaycastHit
    {
        internal RaycastHit(Transform transform)
        {
            this.transform = transform;
        }

        public Transform transform { get; }
    }
}
