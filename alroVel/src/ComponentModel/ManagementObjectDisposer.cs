using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace alroVel.ComponentModel
{
    /// <summary>
    /// Runs WMI queries and disposes every searcher and result collection it opened when it is
    /// disposed; the objects already read stay usable.
    /// </summary>
    public class ManagementObjectDisposer : IDisposable
    {
        private readonly List<IDisposable> opened = new List<IDisposable>();

        public int Count(string wql)
        {
            return Query(wql).Count;
        }

        public IEnumerable<ManagementBaseObject> Search(string wql)
        {
            return Query(wql).Cast<ManagementBaseObject>();
        }

        private ManagementObjectCollection Query(string wql)
        {
            var searcher = new ManagementObjectSearcher(wql);
            opened.Add(searcher);
            var result = searcher.Get();
            opened.Add(result);
            return result;
        }

        public void Dispose()
        {
            foreach (var item in opened)
                item.Dispose();
            opened.Clear();
        }
    }
}
