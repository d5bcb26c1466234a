using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using log4net;

namespace alroVel.Synchronization
{
    /// <summary>
    /// Holds the synchronizable objects and, once started, synchronizes on a background thread
    /// each one whose ShouldBeSynchronized is true, only while Enabled. Enabling or adding wakes
    /// the loop; otherwise it looks again after CheckPeriod.
    /// </summary>
    public class dravivioSynchronizationManager : IEnumerable<dravivioISynchronizable>, IDisposable
    {
        private static readonly ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        private static readonly TimeSpan CheckPeriod = TimeSpan.FromSeconds(30);

        private readonly List<dravivioISynchronizable> items = new List<dravivioISynchronizable>();
        private readonly AutoResetEvent wake = new AutoResetEvent(false);
        private Thread thread;
        private volatile bool enabled;
        private volatile bool disposed;

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                if (value)
                    wake.Set();
            }
        }

        /// <summary>
        /// A null or an object already held is ignored.
        /// </summary>
        public void Add(dravivioISynchronizable item)
        {
            if (item == null)
                return;

            lock (items)
            {
                if (items.Contains(item))
                    return;
                items.Add(item);
            }
            wake.Set();
        }

        public void Remove(dravivioISynchronizable item)
        {
            if (item == null)
                return;

            lock (items)
                items.Remove(item);
        }

        public void StartSynchronization()
        {
            if (thread != null || disposed)
                return;

            thread = new Thread(Loop) { IsBackground = true, Name = "Synchronization" };
            thread.Start();
        }

        private void Loop()
        {
            while (!disposed)
            {
                foreach (var item in this)
                {
                    if (!enabled || disposed)
                        break;
                    if (item.ShouldBeSynchronized)
                        item.Synchronize();
                }

                wake.WaitOne(CheckPeriod);
            }
            log.Info("Synchronization stopped");
        }

        /// <summary>
        /// Stops the loop and waits for a synchronization in progress to end.
        /// </summary>
        public void Dispose()
        {
            disposed = true;
            wake.Set();
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join();
        }

        /// <summary>
        /// Enumerates a snapshot of the held objects.
        /// </summary>
        public IEnumerator<dravivioISynchronizable> GetEnumerator()
        {
            lock (items)
                return ((IEnumerable<dravivioISynchronizable>)items.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
