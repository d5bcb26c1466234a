using System;
using System.Threading.Tasks;

namespace alroVel.Threading
{
    /// <summary>
    /// Runs an asynchronous refresh so that runs never overlap: a request made while a run is in
    /// progress is folded into one more run after it. Converts to Func&lt;Task&gt; for Task.Run.
    /// </summary>
    public class RefreshCallbackAsync
    {
        private readonly Func<Task> callback;
        private readonly object sync = new object();
        private bool running;
        private bool pending;

        public RefreshCallbackAsync(Func<Task> callback)
        {
            this.callback = callback;
        }

        public static implicit operator Func<Task>(RefreshCallbackAsync refresh)
        {
            return refresh.RefreshAsync;
        }

        public async Task RefreshAsync()
        {
            lock (sync)
            {
                if (running)
                {
                    pending = true;
                    return;
                }
                running = true;
            }

            try
            {
                bool again = true;
                while (again)
                {
                    await callback();
                    lock (sync)
                    {
                        again = pending;
                        pending = false;
                        running = again;
                    }
                }
            }
            catch
            {
                lock (sync)
                {
                    running = false;
                    pending = false;
                }
                throw;
            }
        }
    }
}
