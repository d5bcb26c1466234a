/*
 * Abstract base for route storage; it adds nothing to dravivioFileSynchronizable but its type.
 */
using System.IO;
using alroVel.Synchronization;

namespace alroVel.Route
{
    public abstract class dravivioRouteManager : dravivioFileSynchronizable
    {
        protected dravivioRouteManager(DirectoryInfo dataDir)
            : base(dataDir)
        {
        }
    }
}
