/*
 * Roots one user's route storage at the directory CreateUserDataSubdir gives for the user's Id and
 * "Routes".
 */
using alroVel.User;

namespace alroVel.Route
{
    public class dravivioRouteFileBasedManager : dravivioRouteManager
    {
        public dravivioRouteFileBasedManager(dravivioUser user)
            : base(dravivioApplicationBackend.CreateUserDataSubdir(user.Id, "Routes"))
        {
        }
    }
}
