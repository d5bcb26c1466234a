// Stand-in for the Unity engine (UnityEngine): Renderer and MeshRenderer. Nothing is drawn here; a
// renderer holds whether it is enabled, its material and its shadow mode.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;

        public Material sharedMaterial { get; set; }

        // Unity would hand this renderer its own copy of the material when read; with nothing drawn
        // the stand-in keeps one material for both.
        public Material material
        {
            get { return sharedMaterial; }
            set { sharedMaterial = value; }
        }

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
    }

    public class MeshRenderer : Renderer
    {
    }
}
