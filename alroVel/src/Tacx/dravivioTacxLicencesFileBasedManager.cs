/*
 * Roots one user's licence storage at the directory CreateUserDataSubdir gives for the user's Id
 * and its folder name.
 */
using alroVel.User;

namespace alroVel.Tacx
{
    public class dravivioTacxLicencesFileBasedManager : dravivioTacxLicencesManager
    {
        public dravivioTacxLicencesFileBasedManager(dravivioUser user)
            : base(dravivioApplicationBackend.CreateUserDataSubdir(user.Id, "TacxLicences"))
        {
        }
    }
}
