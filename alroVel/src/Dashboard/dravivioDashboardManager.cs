/*
 * Synchronizes dashboard files from its directory and holds a notification list made elsewhere;
 * this class only stores the list, it never creates it.
 */
using System.IO;
using alroVel.Synchronization;

namespace alroVel.Dashboard
{
    public abstract class dravivioDashboardManager : dravivioFileSynchronizable
    {
        protected dravivioDashboardManager(DirectoryInfo dataDir, dravivioFileSynchronizable notificationList)
            : base(dataDir)
        {
            NotificationList = notificationList;
        }

        public dravivioFileSynchronizable NotificationList { get; }
    }
}
