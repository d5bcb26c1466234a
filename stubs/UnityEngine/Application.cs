// Stand-in for the Unity engine (UnityEngine): Application. The host program owns the process, so Quit
// raises quitting, for the host to end its frame loop, instead of ending the process.
using System;

namespace UnityEngine
{
    public static class Application
    {
        public static event Action quitting;

        public static void Quit()
        {
            quitting?.Invoke();
        }
    }
}
