/*
 * Roots one user's notification storage at the directory CreateUserDataSubdir gives for the user's
 * Id and "Notifications".
 */
using alroVel.User;

namespace alroVel.Notification
{
    public class dravivioNotificationFileBasedManager : dravivioNotificationManager
    {
        public dravivioNotificationFileBasedManager(dravivioUser user)
            : base(dravivioApplicationBackend.CreateUserDataSubdir(user.Id, "Notifications"))
        {
        }
    }
}
