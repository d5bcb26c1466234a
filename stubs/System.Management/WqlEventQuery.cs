// Stand-in for Windows Management Instrumentation (WMI): a WQL event query.
namespace System.Management
{
    public class WqlEventQuery
    {
        public WqlEventQuery(string queryOrEventClassName)
        {
            EventClass = ManagementRepository.EventClass(queryOrEventClassName);
        }

        internal string EventClass { get; }
    }
}
