/*
 * Keeps a user's dashboard in the Dashboard subdirectory of that user's data and passes the
 * notification list through unchanged.
 */
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Dashboard
{
    public class dravivioDashboardFileBasedManager : dravivioDashboardManager
    {
        public dravivioDashboardFileBasedManager(dravivioUser user, dravivioFileSynchronizable notificationList)
            : base(dravivioApplicationBackend.CreateUserDataSubdir(user.Id, "Dashboard"), notificationList)
        {
        }
    }
}
