using System;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.Synchronization
{
    public static class dravivioSimpleListUpdaterHelper
    {
        public static dravivioSimpleListUpdaterHelper<T> Create<T>(IList<T> list, Func<T, Predicate<T>> equalPredicate, Action<T, T> updateAction)
        {
            return new dravivioSimpleListUpdaterHelper<T>(list, equalPredicate, updateAction);
        }

        /// <summary>
        /// Two items are equal when the projected property is equal.
        /// </summary>
        public static Func<T, Predicate<T>> EqualPredicate<T, TProp>(Func<T, TProp> equalProperty)
        {
            return x => y => Equals(equalProperty(x), equalProperty(y));
        }
    }

    /// <summary>
    /// Updates a list in place from another: matching items are updated, new ones added and the
    /// ones missing from the other list removed.
    /// </summary>
    public class dravivioSimpleListUpdaterHelper<T>
    {
        readonly IList<T> list;
        readonly Func<T, Predicate<T>> equalPredicate;
        readonly Action<T, T> updateAction;

        public dravivioSimpleListUpdaterHelper(IList<T> list, Func<T, Predicate<T>> equalPredicate, Action<T, T> updateAction)
        {
            this.list = list;
            this.equalPredicate = equalPredicate;
            this.updateAction = updateAction;
        }

        /// <summary>
        /// The update action gets the item already in the list first, then the new one.
        /// </summary>
        public void UpdateList(IEnumerable<T> other)
        {
            var others = other.ToList();

            foreach (var item in list.ToList())
            {
                if (!others.Exists(equalPredicate(item)))
                    list.Remove(item);
            }

            foreach (var item in others)
            {
                var isEqual = equalPredicate(item);
                bool found = false;
                foreach (var existing in list)
                {
                    if (isEqual(existing))
                    {
                        updateAction?.Invoke(existing, item);
                        found = true;
                        break;
                    }
                }
                if (!found)
                    list.Add(item);
            }
        }
    }
}
