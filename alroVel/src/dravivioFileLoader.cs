/*
 * Reads whole files as strings, with only one reader at a time for a given path. Each path,
 * lowercased, maps to a lock object kept in a shared concurrent dictionary. A missing or empty
 * file yields null, and any other read error is logged and also yields null. The class also offers
 * helpers that log copy-protection failures.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using log4net;

namespace alroVel
{
	public class dravivioFileLoader
	{
        protected static object GetLockObjectForPath(string path)
	    {
            // Lowercasing makes paths that differ only in case share one lock. Entries are never
            // removed, so the dictionary grows by one entry per distinct path.
            path = path.ToLowerInvariant();
	        return lockDict.GetOrAdd(path, p => new object());
	    }

        public static void LogCopyProtection(string filePath, bool error = true)
        {
            string msg = "Copy protection failed when loading file: " + filePath;

            if (error)
                log.Error(msg);
            else
                log.Warn(msg);
        }

        public static void LogCopyProtection(FileInfo file, bool error = true)
        {
            LogCopyProtection(file.FullName, error);
        }

		public static string LoadFileAsString(string filePath)
		{
			lock(GetLockObjectForPath(filePath))
			{
				try
				{
					// An empty file becomes null, so callers cannot tell it apart from a missing
					// one.
					return StringHelper.EmptyToNull(File.ReadAllText(filePath));
				}
				catch(FileNotFoundException)
				{
					return null;
				}
				catch(Exception e)
				{
					log.Error("LoadFileAsString error, file: " + filePath, e);
					return null;
				}
			}
		}

		public static string LoadFileAsString(FileInfo file)
		{
            return LoadFileAsString(file.FullName);
        }

        protected static ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());
        protected static ConcurrentDictionary<string, object> lockDict = new ConcurrentDictionary<string, object>();
	}
}
