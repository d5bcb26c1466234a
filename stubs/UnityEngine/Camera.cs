// Stand-in for the Unity engine (UnityEngine): Camera, a perspective camera looking along its
// transform's forward (+Z). Nothing is drawn; it projects points for the scripts.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        // The first enabled camera on an active game object (Unity looks for the MainCamera tag).
        public static Camera main
        {
            get
            {
                foreach (var camera in EngineLoop.ActiveComponents<Camera>())
                {
                    if (camera.enabled)
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public float nearClipPlane { get; set; } = 0.3f;

        // Vertical, in degrees.
        public float fieldOfView { get; set; } = 60f;

        // Width over height.
        public float aspect { get; set; } = 16f / 9f;

        // x and y from 0 to 1 across the view, z the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = (float)Math.Tan(fieldOfView * Math.PI / 360.0) * local.z;
            return new Vector3(local.x / (halfHeight * aspect) * 0.5f + 0.5f, local.y / halfHeight * 0.5f + 0.5f, local.z);
        }
    }
}
