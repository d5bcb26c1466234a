/*
 * Abstract base for workout storage; it adds nothing to dravivioFileSynchronizable but its type.
 */
using System.IO;
using alroVel.Synchronization;

namespace alroVel.Workout
{
    public abstract class dravivioWorkoutManager : dravivioFileSynchronizable
    {
        protected dravivioWorkoutManager(DirectoryInfo dataDir)
            : base(dataDir)
        {
        }
    }
}
