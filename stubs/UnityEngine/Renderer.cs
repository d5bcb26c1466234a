// Stand-in for the Unity engine (UnityEngine): Renderer and MeshRenderer. Nothing is drawn here; a
// renderer holds whether it is enabled, its material and its shadow mode.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;

        public Material sharedMaterial { get; set; }

        private Material instance;

        // As in Unity, the first read gives this renderer its own copy of the shared material,
        // which it uses from then on.
        public Material material
        {
            get
            {
                if (sharedMaterial != null && sharedMaterial != instance)
                    sharedMaterial = instance = new Material { color = sharedMaterial.color };
                return sharedMaterial;
            }
            set { sharedMaterial = value; }
        }

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
    }

    public class MeshRenderer : Renderer
    {
    }
}
