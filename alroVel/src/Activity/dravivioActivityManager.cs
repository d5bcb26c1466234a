/*
 * Synchronizes activity files from a data directory. Beside them it keeps a second synchronizable
 * store rooted at the Infos subdirectory, which CreateSubdirectory makes if it is absent.
 */
using System.IO;
using alroVel.Synchronization;

namespace alroVel.Activity
{
    public abstract class dravivioActivityManager : dravivioFileSynchronizable
    {
        protected dravivioActivityManager(DirectoryInfo dataDir)
            : base(dataDir)
        {
            ActivityInfos = new dravivioFileSynchronizable(dataDir.CreateSubdirectory("Infos"));
        }

        /// <summary>
        /// The activity infos, synchronized on their own.
        /// </summary>
        public dravivioFileSynchronizable ActivityInfos { get; }
    }
}
