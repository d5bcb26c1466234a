// Stand-in for the Unity engine (UnityEngine): Application. The host program owns the process, so Quit
// does not end it.
namespace UnityEngine
{
    public static class Application
    {
        public static void Quit()
        {
        }
    }
}
