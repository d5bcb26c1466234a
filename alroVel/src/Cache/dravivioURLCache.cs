using System.IO;

namespace alroVel.Cache
{
    /// <summary>
    /// The cache of downloaded URLs, kept in its folder.
    /// </summary>
    public class dravivioURLCache
    {
        public dravivioURLCache(DirectoryInfo cacheDir)
        {
            CacheDir = cacheDir;
        }

        public DirectoryInfo CacheDir { get; }
    }
}
