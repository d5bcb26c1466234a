// Stand-in for Windows Management Instrumentation (WMI): an instance of a WMI class.
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(string className, IDictionary<string, object> properties)
            : base(className, properties)
        {
        }
    }
}
