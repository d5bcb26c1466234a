using System;
using System.IO;
using System.Reflection;
using log4net;

namespace alroVel.Synchronization
{
    /// <summary>
    /// A synchronizable state kept in a data folder. Nothing is sent to a server: a
    /// synchronization saves the state to the folder and records its time in memory, then raises
    /// SynchronizationFinished.
    /// </summary>
    public class dravivioFileSynchronizable : dravivioEventRaiser, dravivioISynchronizable
    {
        private static readonly ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        private readonly object syncLock = new object();

        private dravivioWeakEvent<dravivioSynchronizableFinishAction> _synchronizationFinished;
        public event dravivioSynchronizableFinishAction SynchronizationFinished { add { _synchronizationFinished += value; } remove { _synchronizationFinished -= value; } }

        public dravivioFileSynchronizable(DirectoryInfo dataDir)
        {
            DataDir = dataDir;
        }

        protected DirectoryInfo DataDir { get; }

        public DateTime LastSynchronizationTimestamp { get; private set; }

        public bool ShouldBeSynchronized
        {
            get { return !SynchronizationDisabled && !SynchronizationRunning && DateTime.UtcNow - LastSynchronizationTimestamp >= SynchronizationPeriod; }
        }

        public TimeSpan SynchronizationPeriod { get; } = TimeSpan.FromMinutes(5);

        public bool SynchronizationRunning { get; private set; }

        public dravivioSynchronizer Synchronizer { get; } = new dravivioSynchronizer();

        public bool SynchronizationDisabled { get; set; }

        public dravivioISynchronizable[] SubSyncObjects { get; } = new dravivioISynchronizable[0];

        /// <summary>
        /// Synchronizes only when ShouldBeSynchronized.
        /// </summary>
        public bool Synchronize()
        {
            return ShouldBeSynchronized && ForceSynchronize();
        }

        /// <summary>
        /// Synchronizes now unless disabled; a synchronization already running is waited for
        /// first.
        /// </summary>
        public bool ForceSynchronize()
        {
            if (SynchronizationDisabled)
                return false;

            bool success = false;
            lock (syncLock)
            {
                SynchronizationRunning = true;
                try
                {
                    Save();
                    SetLastSynchronizationTimestamp();
                    success = true;
                }
                catch (Exception e)
                {
                    log.Error("Synchronization of " + GetType().Name + " failed", e);
                }
                finally
                {
                    SynchronizationRunning = false;
                }
            }

            CallEvent(_synchronizationFinished, this, success);
            return success;
        }

        public void SaveWithoutSynchronization()
        {
            Save();
        }

        /// <summary>
        /// Writes the state to the data folder; the sync time alone needs nothing here.
        /// </summary>
        protected virtual void Save()
        {
        }

        public void ClearLastSynchronizationTimestamp()
        {
            LastSynchronizationTimestamp = DateTime.MinValue;
        }

        public void SetLastSynchronizationTimestamp()
        {
            LastSynchronizationTimestamp = DateTime.UtcNow;
        }
    }
}
