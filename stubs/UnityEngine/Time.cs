// Stand-in for the Unity engine (UnityEngine): Time. EngineLoop.RunFrame sets the frame's deltaTime and
// adds it to time, the seconds since the start.
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }

        public static float time { get; internal set; }
    }
}
