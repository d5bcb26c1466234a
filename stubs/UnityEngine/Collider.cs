// Stand-in for the Unity engine (UnityEngine): colliders for Physics.Raycast. A BoxCollider is the box
// of its game object's scale around its position, aligned with the axes; a MeshCollider is never hit.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal virtual bool Intersect(Ray ray, out float distance)
        {
            distance = 0;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        // A ray starting inside the box doesn't hit it, as in Unity.
        internal override bool Intersect(Ray ray, out float distance)
        {
            var center = transform.position;
            var scale = transform.lossyScale;
            float[] origin = { ray.origin.x - center.x, ray.origin.y - center.y, ray.origin.z - center.z };
            float[] direction = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] half = { Math.Abs(scale.x) / 2, Math.Abs(scale.y) / 2, Math.Abs(scale.z) / 2 };

            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                if (direction[axis] == 0)
                {
                    if (Math.Abs(origin[axis]) > half[axis])
                    {
                        distance = 0;
                        return false;
                    }
                    continue;
                }
                float t1 = (-half[axis] - origin[axis]) / direction[axis];
                float t2 = (half[axis] - origin[axis]) / direction[axis];
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            distance = enter;
            return enter >= 0 && enter <= exit;
        }
    }

    public class MeshCollider : Collider
    {
    }
}
