// Stand-in for Windows Management Instrumentation (WMI): the repository of the objects a
// Windows machine would have, filled by the caller.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// In-memory WMI repository, empty by default (a machine without those devices). Class and
    /// property names are case-insensitive. Adding or removing an object raises
    /// Win32_DeviceChangeEvent to the started watchers of that event, on the caller's thread.
    /// </summary>
    public static class ManagementRepository
    {
        internal const string DeviceChangeEvent = "Win32_DeviceChangeEvent";

        static readonly object sync = new object();
        static readonly List<ManagementObject> objects = new List<ManagementObject>();
        static readonly List<ManagementEventWatcher> watchers = new List<ManagementEventWatcher>();

        // SELECT <properties> FROM <class> [WHERE <property> = '<value>' | <property> LIKE '<pattern>']
        static readonly Regex query = new Regex(
            @"^\s*SELECT\s+.+?\s+FROM\s+(?<class>\w+)(\s+WHERE\s+(?<prop>\w+)\s*(?<op>=|LIKE\b)\s*'(?<value>(\\.|[^'\\])*)')?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        public static ManagementObject Add(string className, IDictionary<string, object> properties)
        {
            var mo = new ManagementObject(className, properties);
            lock (sync)
                objects.Add(mo);
            RaiseDeviceChange();
            return mo;
        }

        public static bool Remove(ManagementBaseObject mo)
        {
            bool removed;
            lock (sync)
                removed = objects.Remove(mo as ManagementObject);
            if (removed)
                RaiseDeviceChange();
            return removed;
        }

        /// <summary>
        /// Empties the repository without raising any event.
        /// </summary>
        public static void Clear()
        {
            lock (sync)
                objects.Clear();
        }

        internal static List<ManagementBaseObject> Instances(string className)
        {
            lock (sync)
                return objects.Where(o => string.Equals(o.ClassName, className, StringComparison.OrdinalIgnoreCase))
                              .Cast<ManagementBaseObject>().ToList();
        }

        /// <summary>
        /// Answers a WQL data query with whole objects; string comparisons are case-insensitive as
        /// in WQL, and LIKE takes the % and _ wildcards.
        /// </summary>
        internal static List<ManagementBaseObject> Select(string wql)
        {
            var m = Parse(wql);
            var result = Instances(m.Groups["class"].Value);

            if (m.Groups["prop"].Success)
            {
                var prop = m.Groups["prop"].Value;
                var value = Regex.Replace(m.Groups["value"].Value, @"\\(.)", "$1");
                Func<string, bool> matches = s => string.Equals(s, value, StringComparison.OrdinalIgnoreCase);
                if (!m.Groups["op"].Value.Equals("=", StringComparison.Ordinal))
                {
                    var pattern = new Regex("^" + string.Concat(value.Select(c => c == '%' ? ".*" : c == '_' ? "." : Regex.Escape(c.ToString()))) + "$",
                        RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    matches = pattern.IsMatch;
                }
                result = result.Where(o => o[prop] != null && matches(o[prop].ToString())).ToList();
            }

            return result;
        }

        internal static string EventClass(string wql)
        {
            return Parse(wql).Groups["class"].Value;
        }

        static Match Parse(string wql)
        {
            var m = query.Match(wql ?? "");
            if (!m.Success)
                throw new ArgumentException("Invalid query: " + wql);
            return m;
        }

        internal static void Started(ManagementEventWatcher watcher)
        {
            lock (sync)
            {
                if (!watchers.Contains(watcher))
                    watchers.Add(watcher);
            }
        }

        internal static void Stopped(ManagementEventWatcher watcher)
        {
            lock (sync)
                watchers.Remove(watcher);
        }

        static void RaiseDeviceChange()
        {
            ManagementEventWatcher[] started;
            lock (sync)
                started = watchers.Where(w => string.Equals(w.EventClass, DeviceChangeEvent, StringComparison.OrdinalIgnoreCase)).ToArray();

            foreach (var watcher in started)
                watcher.Raise();
        }
    }
}
