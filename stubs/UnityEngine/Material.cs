// Stand-in for the Unity engine (UnityEngine): Material. Nothing is drawn here, so a material only
// holds its colour and float properties.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Color color { get; set; } = new Color(1, 1, 1, 1);

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            return floats.TryGetValue(name, out var value) ? value : 0f;
        }
    }
}
