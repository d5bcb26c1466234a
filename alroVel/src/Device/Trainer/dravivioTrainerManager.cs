/*
 * Base for trainer stores; it only passes its data directory to dravivioFileSynchronizable.
 */
using System.IO;
using alroVel.Synchronization;

namespace alroVel.Device.Trainer
{
    public abstract class dravivioTrainerManager : dravivioFileSynchronizable
    {
        protected dravivioTrainerManager(DirectoryInfo dataDir)
            : base(dataDir)
        {
        }
    }
}
