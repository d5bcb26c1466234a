// Stand-in for Windows Management Instrumentation (WMI): a watcher of WMI events.
namespace System.Management
{
    /// <summary>
    /// Receives the events of its query from the repository between Start and Stop.
    /// </summary>
    public class ManagementEventWatcher : IDisposable
    {
        public ManagementEventWatcher(WqlEventQuery query)
        {
            EventClass = query.EventClass;
        }

        public event EventArrivedEventHandler EventArrived;

        internal string EventClass { get; }

        public void Start()
        {
            ManagementRepository.Started(this);
        }

        public void Stop()
        {
            ManagementRepository.Stopped(this);
        }

        internal void Raise()
        {
            EventArrived?.Invoke(this, new EventArrivedEventArgs());
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
