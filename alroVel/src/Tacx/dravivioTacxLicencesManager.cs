/*
 * Abstract base for licence storage; it adds nothing to dravivioFileSynchronizable but its type.
 */
using System.IO;
using alroVel.Synchronization;

namespace alroVel.Tacx
{
    public abstract class dravivioTacxLicencesManager : dravivioFileSynchronizable
    {
        protected dravivioTacxLicencesManager(DirectoryInfo dataDir)
            : base(dataDir)
        {
        }
    }
}
