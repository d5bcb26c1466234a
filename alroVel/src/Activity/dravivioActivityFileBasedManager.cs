/*
 * Keeps a user's activities in the Activities subdirectory of that user's data, made through
 * dravivioApplicationBackend.
 */
using alroVel.User;

namespace alroVel.Activity
{
    public class dravivioActivityFileBasedManager : dravivioActivityManager
    {
        public dravivioActivityFileBasedManager(dravivioUser user)
            : base(dravivioApplicationBackend.CreateUserDataSubdir(user.Id, "Activities"))
        {
        }
    }
}
