// Stand-in for the Unity engine (UnityEngine.Rendering): ShadowCastingMode. Nothing is drawn here.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }
}
