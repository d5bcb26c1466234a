using System;
using System.Threading;

namespace alroVel.Threading
{
    /// <summary>
    /// Timer whose ticks never overlap: the next tick is due a period after the callback of the
    /// previous one has returned. Nothing is called after Dispose.
    /// </summary>
    public class OneTickTimer : IDisposable
    {
        private readonly TimerCallback callback;
        private readonly int period;
        private readonly Timer timer;
        private readonly object sync = new object();
        private bool disposed;

        public OneTickTimer(TimerCallback callback, int period)
        {
            this.callback = callback;
            this.period = period;
            timer = new Timer(Tick);
        }

        public void Start(int dueTime)
        {
            Schedule(dueTime);
        }

        private void Tick(object state)
        {
            lock (sync)
            {
                if (disposed)
                    return;
            }

            try
            {
                callback(null);
            }
            finally
            {
                Schedule(period);
            }
        }

        private void Schedule(int dueTime)
        {
            lock (sync)
            {
                if (!disposed)
                    timer.Change(dueTime, Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                disposed = true;
                timer.Dispose();
            }
        }
    }
}
