using log4net;

namespace alroVel
{
    public static class BackendFatalErrorReporter
    {
        private static readonly ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        /// <summary>
        /// Reports that the application cannot save or delete its files.
        /// </summary>
        public static void DiskAccessFail(bool failed)
        {
            if (failed)
                log.Fatal("Disk access failed: files cannot be saved or deleted");
        }
    }
}
