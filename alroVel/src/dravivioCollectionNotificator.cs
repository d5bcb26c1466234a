/*
 * Provides a list that is safe to use from several threads and reports its changes. Reads take the
 * read lock and changes take the write lock of one recursive ReaderWriterLockSlim. After an item
 * is added or removed, the collection raises ItemAdded or ItemRemoved with the item as sender.
 * Items that implement INotifyPropertyChanged are subscribed while they are in the list, and their
 * changes are raised again as ItemChanged. Enumeration walks a snapshot array, so the list may
 * change during a foreach. Null items are rejected.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using alroVel;
using System.Threading;
using alroVel.Synchronization;
using Newtonsoft.Json;
using System.ComponentModel;

namespace alroVel
{
    public class dravivioCollectionNotificator<T> : dravivioEventRaiser, IList<T>
    {
        #region Events

        dravivioWeakEvent<EventHandler> _ItemAdded;
        public event EventHandler ItemAdded { add { _ItemAdded += value; } remove { _ItemAdded -= value; } }
        dravivioWeakEvent<EventHandler> _ItemRemoved;
        public event EventHandler ItemRemoved { add { _ItemRemoved += value; } remove { _ItemRemoved -= value; } }
        dravivioWeakEvent<PropertyChangedEventHandler> _ItemChanged;
        public event PropertyChangedEventHandler ItemChanged { add { _ItemChanged += value; } remove { _ItemChanged -= value; } }
        #endregion

        protected readonly List<T> internalList;
        /// <summary>
        /// Recursion is allowed, so code running under the write lock, such as Update or RemoveAll,
        /// can call back into members that take the lock again on the same thread.
        /// </summary>
        protected readonly System.Threading.ReaderWriterLockSlim rwLockList;


        public dravivioCollectionNotificator(int capacity)
        {
            //For do jobs like allgorithm about activities distance and ... from TargetListManager items in recursion
            rwLockList = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
            internalList = new List<T>(capacity);
        }

        public dravivioCollectionNotificator()
            : this(0)
        {
        }

        #region IList<T> Members

        public int IndexOf(T item)
        {
            rwLockList.EnterReadLock();
            try
            {
                return internalList.IndexOf(item);
            }
            finally
            {
                rwLockList.ExitReadLock();
            }
        }

        public virtual void Insert(int index, T item)
        {
            // The null check comes before the lock, so a rejected item never blocks other threads.
            if(item == null)    throw new InvalidOperationException("cannot add null item");

            rwLockList.EnterWriteLock();
            try
            {
                // The duplicate check and the insert share one write lock, so two threads cannot
                // both insert the same item. An index that is out of range throws from List, and
                // the finally block still releases the lock.
                if (internalList.Contains(item))
                    throw new InvalidOperationException("This item is alredy in collection");


                internalList.Insert(index, item);
            }
            finally
            {
                rwLockList.ExitWriteLock();
            }

            // Events and subscriptions happen after the lock is released, so handlers can read or
            // change the collection freely.
            AfterAdd(item);
        }

        public void RemoveAt(int index)
        {
            // Reads the item and removes it under two separate locks. Remove drops the first
            // element equal to that item, which with duplicates can sit at a lower index.
            Remove(this[index]);
        }

        public T this[int index]
        {
            get
            {
                rwLockList.EnterReadLock();
                try
                {
                    return internalList[index];
                }
                finally
                {
                    rwLockList.ExitReadLock();
                }
            }
            set
            {
                // Not atomic: between the two calls another thread can see the list one item
                // shorter.
                RemoveAt(index);
                Insert(index, value);
            }
        }

        #endregion

        #region ICollection<T> Members

        public virtual void Add(T item)
        {
            if (item == null)    throw new InvalidOperationException("cannot add null item");

            rwLockList.EnterWriteLock();
            try
            {
                // Unlike Insert, duplicates are accepted here, and each copy subscribes to
                // PropertyChanged again.
                internalList.Add(item);
            }
            finally
            {
                rwLockList.ExitWriteLock();
            }

            AfterAdd(item);
        }

        public virtual void AddRange(IEnumerable<T> collection)
        {
            // Each item is added and announced one at a time, so a null partway through throws
            // after the earlier items are already in.
            foreach (var i in collection)
                Add(i);
        }

        public virtual bool AddIfNotContains(T item)
        {
            if (item == null)    throw new InvalidOperationException("cannot add null item");

            rwLockList.EnterWriteLock();
            try
            {
                // Returns false for an item already present, without raising any event.
                if (internalList.Contains(item))
                    return false;

                internalList.Add(item);
            }
            finally
            {
                rwLockList.ExitWriteLock();
            }

            AfterAdd(item);

            return true;
        }
        
        /// <summary>
        /// Raises no ItemRemoved event, but drops the PropertyChanged subscriptions on the items.
        /// </summary>
        public virtual void Clear()
        {
            T[] cleared;
            rwLockList.EnterWriteLock();
            try
            {
                // The items are copied under the lock so their handlers can be detached after the
                // lock is released.
                cleared = internalList.ToArray();
                internalList.Clear();
            }
            finally
            {
                rwLockList.ExitWriteLock();
            }

            foreach (var noti in cleared.OfType<INotifyPropertyChanged>())
                noti.PropertyChanged -= propChanger_PropertyChanged;
        }

        public bool Contains(T item)
        {
            rwLockList.EnterReadLock();
            try
            {
                return internalList.Contains(item);
            }
            finally
            {
                rwLockList.ExitReadLock();
            }
        }

        public bool Exists(Predicate<T> match)
        {
            rwLockList.EnterReadLock();
            try
            {
                return internalList.Exists(match);
            }
            finally
            {
                rwLockList.ExitReadLock();
            }
        }

        public T Find(Predicate<T> match)
        {
            rwLockList.EnterReadLock();
            try
            {
                return internalList.Find(match);
            }
            finally
            {
                rwLockList.ExitReadLock();
            }
        }

        public List<T> FindAll(Predicate<T> match)
        {
            rwLockList.EnterReadLock();
            try
            {
                return internalList.FindAll(match);
            }
            finally
            {
                rwLockList.ExitReadLock();
            }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            rwLockList.EnterReadLock();
            try
            {
                internalList.CopyTo(array, arrayIndex);
            }
            finally
            {
                rwLockList.ExitReadLock();
            }
        }

        public int Count
        {
            get
            {
                rwLockList.EnterReadLock();
                try
                {
                    return internalList.Count;
                }
                finally
                {
                    rwLockList.ExitReadLock();
                }
            }
        }

        public bool IsReadOnly { get { return false; } }

        /// <summary>
        /// Called with needLock false only from RemoveAll, which already holds the write lock. In
        /// that case ItemRemoved is raised while the lock is still held, unlike in Remove.
        /// </summary>
        bool RemoveInternal(T item, bool needLock)
        {
            if (needLock)    rwLockList.EnterWriteLock();
            bool removed;
            try
            {
               removed = internalList.Remove(item);
            }
            finally
            {
                if (needLock)   rwLockList.ExitWriteLock();
            }

            if (removed)
            {
                AfterRemove(item);

                return true;
            }

            return false;
        }

        public virtual bool Remove(T item)
        {
            return RemoveInternal(item, true);
        }

        public virtual int RemoveAll(Predicate<T> match)
        {
            //Simple algorithm can remove on single item more than once -> fires event more then once

            int count = 0;
            rwLockList.EnterWriteLock();
            try
            {
                // Walking from the end means each removal only shifts items that have already been
                // checked. For example, with [a, b, c] where a and c match, i = 2 removes c and i
                // = 0 removes a, giving a count of 2.
                for(int i = internalList.Count - 1; i >= 0; i--)
                {
                    var item = internalList[i];

                    //item must be from internalList (is if)
                    if (match(item))
                    {
                        RemoveInternal(item, false);
                        count++;
                    }
                }
            }
            finally
            {
                rwLockList.ExitWriteLock();
            }

            return count;
        }

        #endregion

        #region IEnumerable<T> Members

        public T[] ToArray()
        {
            rwLockList.EnterReadLock();
            try
            {
                return internalList.ToArray();
            }
            finally
            {
                rwLockList.ExitReadLock();
            }
        }

        public List<T> ToList()
        {
            rwLockList.EnterReadLock();
            try
            {
                return new List<T>(internalList);
            }
            finally
            {
                rwLockList.ExitReadLock();
            }
        }

        public void Update(IEnumerable<T> other, Func<T, Predicate<T>> equalPredicate, Action<T, T> updateAction)
        {
            rwLockList.EnterWriteLock();
            try
            {
                // The whole update runs under the write lock. Any call the helper makes back into
                // this collection re-enters the lock, which the recursion policy allows.
                dravivioSimpleListUpdaterHelper.Create(this, equalPredicate, updateAction).UpdateList(other);
            }
            finally
            {
                rwLockList.ExitWriteLock();
            }
        }

        public void Update<TProp>(IEnumerable<T> other, Func<T, TProp> equalProperty, Action<T, T> updateAction)
        {
            // Turns the property selector into the per-item predicate that the other Update
            // overload expects.
            Update(other, dravivioSimpleListUpdaterHelper.EqualPredicate(equalProperty), updateAction);
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates a copy taken under the read lock, so a loop holds no lock and does not
            // see later changes.
            return ((IEnumerable<T>)ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        protected virtual void propChanger_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The changed item is passed on as the sender, together with the original event
            // arguments.
            CallEvent(_ItemChanged, sender, e);
        }

        protected void AfterAdd(T item)
        {
            // The event is raised before the item is subscribed, so a handler does not yet receive
            // ItemChanged for it.
            CallEvent(_ItemAdded, item, null);

            var noti = item as INotifyPropertyChanged;
            if (noti != null)
                noti.PropertyChanged += propChanger_PropertyChanged;
        }
        protected void AfterRemove(T item)
        {
            var noti = item as INotifyPropertyChanged;
            // The subscription is dropped before ItemRemoved is raised, so handlers no longer get
            // ItemChanged from the removed item.
            if (noti != null)
                noti.PropertyChanged -= propChanger_PropertyChanged;

            CallEvent(_ItemRemoved, item, null);
        }
    }

    //Don't use this
    public class SafeEnumerator<T> : IEnumerator<T>
    {
        private readonly IEnumerator<T> m_Inner;
        private readonly System.Threading.ReaderWriterLockSlim _lock;

        public SafeEnumerator(IList<T> innerList, System.Threading.ReaderWriterLockSlim _lock)
        {
            this._lock = _lock;
            // The read lock is held from construction until Dispose, so writers wait all that
            // time. ReaderWriterLockSlim requires Dispose to run on the thread that created the
            // enumerator.
            _lock.EnterReadLock();
            m_Inner = innerList.GetEnumerator();
        }

        #region IEnumerator<T> Members

        public void Dispose()
        {
            _lock.ExitReadLock();
        }

        #endregion

        #region IEnumerator Members

        public bool MoveNext()
        {
            return m_Inner.MoveNext();
        }

        public void Reset()
        {
            m_Inner.Reset();
        }

        public T Current
        {
            get { return m_Inner.Current; }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        #endregion
    }
}
