// Stand-in for SydenorLib.AR.ARMeshFactory: builds the road meshes of an AR route from its camera track.
using System.Collections.Generic;
using UnityEngine;

namespace SydenorLib.AR
{
    public static class ARMeshFactory
    {
        /// <summary>
        /// A strip of road, width route units wide and yOffset (world units) below the camera,
        /// along the camera path: a left/right vertex pair every frameStep camera frames where the
        /// camera has moved at least minStepLength route units since the last pair, two triangles
        /// between pairs. uv2 holds (0 left / 1 right, camera frame). The GameObject "Trajectory"
        /// has a MeshFilter and a MeshRenderer.
        /// </summary>
        public static GameObject CreateTrajectory(Route route, int frameStep, float width, float minStepLength, float yOffset)
        {
            var vertices = new List<Vector3>();
            var uv2 = new List<Vector2>();
            var indices = new List<int>();
            var count = route.cameraPositions != null ? route.cameraPositions.Length : 0;
            var halfWidth = width * 0.5f * route.scale;
            var last = new Vector3(0, 0, 0);

            for (var frame = 0; frame < count; frame += frameStep)
            {
                var position = route.GetCameraPosition(frame);
                if (vertices.Count > 0 && (position - last).magnitude < minStepLength * route.scale)
                    continue;
                last = position;

                var rotation = route.GetTrajectoryOrientation(frame);
                var down = Vector3.up * -yOffset;
                vertices.Add(position + (rotation * (down + Vector3.left * halfWidth)));
                vertices.Add(position + (rotation * (down + Vector3.right * halfWidth)));
                uv2.Add(new Vector2(0, frame));
                uv2.Add(new Vector2(1, frame));

                var right = vertices.Count - 1;
                if (right >= 3)
                    indices.AddRange(new[] { right - 3, right - 1, right - 2, right - 2, right - 1, right });
            }

            var mesh = new Mesh();
            mesh.vertices = vertices.ToArray();
            mesh.uv2 = uv2.ToArray();
            mesh.SetIndices(indices.ToArray(), MeshTopology.Triangles, 0);

            var gameObject = new GameObject("Trajectory");
            gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            gameObject.AddComponent<MeshRenderer>();
            return gameObject;
        }
    }
}
