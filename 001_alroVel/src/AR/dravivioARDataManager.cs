using System.IO;

namespace alroVel.AR
{
    /// <summary>
    /// Keeps the AR data of the routes in its folder.
    /// </summary>
    public class dravivioARDataManager
    {
        public dravivioARDataManager()
        {
            DataDir = dravivioApplicationBackend.CreateDataSubdir("ARData");
        }

        public DirectoryInfo DataDir { get; }
    }
}
