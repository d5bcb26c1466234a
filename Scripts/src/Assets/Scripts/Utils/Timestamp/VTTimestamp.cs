using System;

namespace Assets.Scripts.Utils.Timestamp
{
    /// <summary>
    /// Timestamp of rider samples, as the desktop app stamps them.
    /// </summary>
    public static class VTTimestamp
    {
        /// <summary>
        /// Milliseconds since 1970-01-01 UTC.
        /// </summary>
        public static double Now
        {
            get { return (DateTime.UtcNow - DateTime.UnixEpoch).TotalMilliseconds; }
        }
    }
}
