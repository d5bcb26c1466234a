// Stand-in for the Unity engine (UnityEngine.Analytics): Analytics. There is no analytics service here;
// the user id is kept and sent nowhere.
namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        internal static string userId;

        public static void SetUserId(string userId)
        {
            Analytics.userId = userId;
        }
    }
}
