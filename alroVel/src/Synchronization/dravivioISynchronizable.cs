using System;

namespace alroVel.Synchronization
{
    /// <summary>
    /// Raised when a synchronization ends; success is false when it failed.
    /// </summary>
    public delegate void dravivioSynchronizableFinishAction(dravivioISynchronizable syncObject, bool success);

    /// <summary>
    /// A storable object that is synchronized on a period and may own child objects synchronized
    /// with it.
    /// </summary>
    public interface dravivioISynchronizable : dravivioIStorable
    {
        /// <summary>
        /// Synchronization was finished
        /// </summary>
        event dravivioSynchronizableFinishAction SynchronizationFinished;

        /// <summary>
        /// Return  last synchronization time
        /// </summary>
        DateTime LastSynchronizationTimestamp { get; }
        /// <summary>
        /// Returns true if synchronization is required
        /// </summary>
        bool ShouldBeSynchronized { get; }

        /// <summary>
        /// Should be synchronized period
        /// </summary>
        TimeSpan SynchronizationPeriod { get; }
        /// <summary>
        /// Returns true if synchronization IS RUNNING
        /// </summary>
        bool SynchronizationRunning { get; }


        /// <summary>
        /// The synchronizer that performs the work for this object.
        /// </summary>
        dravivioSynchronizer Synchronizer { get; }

        /// <summary>
        /// Synchronize
        /// </summary>
        bool Synchronize();
        /// <summary>
        /// FORCE Synchronize
        /// </summary>
        bool ForceSynchronize();

        /// <summary>
        /// Realize save without synchronization, save will be waiting
        /// </summary> 
        void SaveWithoutSynchronization();

        /// <summary>
        /// When true, the object is excluded from synchronization.
        /// </summary>
        bool SynchronizationDisabled { get; set; }

        /// <summary>
        /// Child objects synchronized together with this one; an object with none returns them
        /// empty or null per implementation.
        /// </summary>
        dravivioISynchronizable[] SubSyncObjects { get; }

        // Clears record in synchronization history

        void ClearLastSynchronizationTimestamp();

        /// <summary>
        /// Records the current time as the last synchronization, which resets the wait before
        /// ShouldBeSynchronized turns true again.
        /// </summary>
        void SetLastSynchronizationTimestamp();
    }
}
