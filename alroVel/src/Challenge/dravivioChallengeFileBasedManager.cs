/*
 * Keeps a user's challenges in the Challenges subdirectory of that user's data.
 */
using alroVel.User;

namespace alroVel.Challenge
{
    public class dravivioChallengeFileBasedManager : dravivioChallengeManager
    {
        public dravivioChallengeFileBasedManager(dravivioUser user)
            : base(dravivioApplicationBackend.CreateUserDataSubdir(user.Id, "Challenges"))
        {
        }
    }
}
