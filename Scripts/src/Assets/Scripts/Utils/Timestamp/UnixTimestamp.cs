/*
 * Gives the current time as fractional Unix seconds, read from the UTC clock on each call.
 */
using System;

namespace Assets.Scripts.Utils.Timestamp
{
    public static class UnixTimestamp
    {
        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static double Now
        {
            get { return (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds; }
        }
    }
}
