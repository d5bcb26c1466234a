// Stand-in for the Unity engine (UnityEngine.Analytics): Analytics. There is no analytics service here;
// the user id is sent nowhere.
namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void SetUserId(string userId)
        {
        }
    }
}
