// Stand-in for Windows Management Instrumentation (WMI): the objects a query or class returned.
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        List<ManagementBaseObject> items;

        internal ManagementObjectCollection(List<ManagementBaseObject> items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return Items.Count; }
        }

        List<ManagementBaseObject> Items
        {
            get { return items ?? throw new ObjectDisposedException(nameof(ManagementObjectCollection)); }
        }

        public IEnumerator GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        public void Dispose()
        {
            items = null;
        }
    }
}
