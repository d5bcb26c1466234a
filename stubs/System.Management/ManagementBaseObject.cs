// Stand-in for Windows Management Instrumentation (WMI): a WMI object and its properties.
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementBaseObject
    {
        internal ManagementBaseObject(string className, IDictionary<string, object> properties)
        {
            ClassName = className;
            Values = new Dictionary<string, object>(properties ?? new Dictionary<string, object>(), StringComparer.OrdinalIgnoreCase);
            Properties = new PropertyDataCollection(this);
        }

        internal string ClassName { get; }

        internal Dictionary<string, object> Values { get; }

        public PropertyDataCollection Properties { get; }

        /// <summary>
        /// The property's value, null for a property the object does not have.
        /// </summary>
        public object this[string propertyName]
        {
            get { return Values.TryGetValue(propertyName, out var value) ? value : null; }
        }
    }
}
