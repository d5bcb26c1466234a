// Stand-in for MPCommon (an outside library): UtcTimeSource, the current UTC time from the system clock.
using System;

namespace MPCommon
{
    public static class UtcTimeSource
    {
        public static DateTime Now
        {
            get { return DateTime.UtcNow; }
        }
    }
}
