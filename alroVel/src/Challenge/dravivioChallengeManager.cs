/*
 * Base for challenge stores; it only passes its data directory to dravivioFileSynchronizable.
 */
using System.IO;
using alroVel.Synchronization;

namespace alroVel.Challenge
{
    public abstract class dravivioChallengeManager : dravivioFileSynchronizable
    {
        protected dravivioChallengeManager(DirectoryInfo dataDir)
            : base(dataDir)
        {
        }
    }
}
