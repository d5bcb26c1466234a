// Stand-in for the Unity engine (UnityEngine): Mesh with its vertices, second UV set, indices per
// submesh and bounds; MeshFilter, which holds a mesh; MeshTopology and Bounds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];
        private Vector2[] uv2Array = new Vector2[0];
        private readonly List<int[]> subMeshIndices = new List<int[]>();

        // As in Unity, the arrays are copied in and out.
        public Vector3[] vertices
        {
            get { return (Vector3[])vertexArray.Clone(); }
            set { vertexArray = (Vector3[])value.Clone(); }
        }

        public Vector2[] uv2
        {
            get { return (Vector2[])uv2Array.Clone(); }
            set { uv2Array = (Vector2[])value.Clone(); }
        }

        public Bounds bounds { get; private set; }

        public int[] GetIndices(int submesh)
        {
            return submesh < subMeshIndices.Count ? (int[])subMeshIndices[submesh].Clone() : new int[0];
        }

        // Nothing is drawn, so the topology is not kept. As in Unity, the bounds are recalculated.
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            while (subMeshIndices.Count <= submesh)
            {
                subMeshIndices.Add(new int[0]);
            }
            subMeshIndices[submesh] = (int[])indices.Clone();
            RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (vertexArray.Length == 0)
            {
                bounds = default;
                return;
            }
            var min = vertexArray[0];
            var max = vertexArray[0];
            foreach (var v in vertexArray)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public enum MeshTopology
    {
        Triangles = 0
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 center { get; set; }

        public Vector3 size { get; set; }
    }
}
