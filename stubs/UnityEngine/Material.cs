// Stand-in for the Unity engine (UnityEngine): Material. Nothing is drawn here, so a material only
// holds its colour.
namespace UnityEngine
{
    public class Material : Object
    {
        public Color color { get; set; } = new Color(1, 1, 1, 1);

        public void SetFloat(string name, float value)
        {
        }
    }
}
