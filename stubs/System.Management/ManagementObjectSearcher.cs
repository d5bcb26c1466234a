// Stand-in for Windows Management Instrumentation (WMI): a WQL data query.
namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            if (queryString == null)
                throw new ObjectDisposedException(nameof(ManagementObjectSearcher));
            // Results come from ManagementRepository here, not from a live WMI query.
            return new ManagementObjectCollection(ManagementRepository.Select(queryString));
        }

        public void Dispose()
        {
            queryString = null;
        }
    }
}
