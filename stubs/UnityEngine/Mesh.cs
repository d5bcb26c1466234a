// Stand-in for the Unity engine (UnityEngine): Mesh with its vertices, second UV set and indices per
// submesh; MeshFilter, which holds a mesh; MeshTopology.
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

        public int[] GetIndices(int submesh)
        {
            return submesh < subMeshIndices.Count ? (int[])subMeshIndices[submesh].Clone() : new int[0];
        }

        // Nothing is drawn, so the topology is not kept.
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            while (subMeshIndices.Count <= submesh)
            {
                subMeshIndices.Add(new int[0]);
            }
            subMeshIndices[submesh] = (int[])indices.Clone();
        }

        // Nothing is drawn, so there are no bounds.
        public void RecalculateBounds()
        {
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
}
