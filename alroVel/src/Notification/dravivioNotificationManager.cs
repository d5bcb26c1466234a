/*
 * Notification storage synchronized from a data directory, holding a second store,
 * NotificationList, in its List subdirectory. CreateSubdirectory makes List if it is absent and
 * reuses it otherwise.
 */
using System.IO;
using alroVel.Synchronization;

namespace alroVel.Notification
{
    public abstract class dravivioNotificationManager : dravivioFileSynchronizable
    {
        protected dravivioNotificationManager(DirectoryInfo dataDir)
            : base(dataDir)
        {
            NotificationList = new dravivioFileSynchronizable(dataDir.CreateSubdirectory("List"));
        }

        /// <summary>
        /// The stored notifications, shared with the dashboard.
        /// </summary>
        public dravivioFileSynchronizable NotificationList { get; }
    }
}
