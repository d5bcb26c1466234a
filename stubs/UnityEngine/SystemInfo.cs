// Stand-in for the Unity engine (UnityEngine): SystemInfo, the machine the program runs on.
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription; }
        }
    }
}
