using System.Threading;

namespace alroVel.Threading
{
    public static class InterlockedHelper
    {
        /// <summary>
        /// Reads a reference that other threads swap with Interlocked.Exchange.
        /// </summary>
        public static T Read<T>(ref T location) where T : class
        {
            return Interlocked.CompareExchange(ref location, null, null);
        }
    }
}
