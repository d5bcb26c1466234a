// Stand-in for Windows Management Instrumentation (WMI): the data of an arrived WMI event.
namespace System.Management
{
    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class EventArrivedEventArgs : EventArgs
    {
    }
}
