using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace SoltaRia.Common
{
    /// <summary>
    /// Observable collection that can take a batch of items with a single Reset notification, and
    /// that worker threads may fill: it raises its notifications as SyncObservableCollection does.
    /// </summary>
    public class ContinuousCollection<T> : SyncObservableCollection<T>
    {
        public ContinuousCollection()
        {
        }

        public ContinuousCollection(IEnumerable<T> items) : base(items)
        {
        }
    }

    /// <summary>
    /// Observable collection that worker threads may change: changes are made under a lock, and
    /// notifications raised off the creating thread reach that thread as a Reset. Notifications
    /// can be suspended for a batch; resuming raises one Reset.
    /// </summary>
    public class SyncObservableCollection<T> : ObservableCollection<T>, IEnumerable<T>
    {
        private readonly object sync = new object();
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private readonly int ownerThreadId = Thread.CurrentThread.ManagedThreadId;
        private int suspendCount;

        public SyncObservableCollection()
        {
        }

        public SyncObservableCollection(IEnumerable<T> items) : base(items)
        {
        }

        public bool IsNotifying => suspendCount == 0;

        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }
            SuspendNotifications();
            try
            {
                foreach (var item in items.ToList())
                {
                    Add(item);
                }
            }
            finally
            {
                ResumeNotifications();
            }
        }

        /// <summary>
        /// Enumerates a copy taken under the lock, so other threads may change the collection
        /// meanwhile.
        /// </summary>
        public new IEnumerator<T> GetEnumerator()
        {
            T[] copy;
            lock (sync)
            {
                copy = new T[Count];
                CopyTo(copy, 0);
            }
            return ((IEnumerable<T>)copy).GetEnumerator();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void SuspendNotifications()
        {
            Interlocked.Increment(ref suspendCount);
        }

        /// <summary>
        /// Ends one SuspendNotifications; the last one raises a Reset.
        /// </summary>
        public void ResumeNotifications()
        {
            if (Interlocked.Decrement(ref suspendCount) > 0)
            {
                return;
            }
            suspendCount = 0;
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void InsertItem(int index, T item)
        {
            lock (sync)
            {
                base.InsertItem(index, item);
            }
        }

        protected override void RemoveItem(int index)
        {
            lock (sync)
            {
                base.RemoveItem(index);
            }
        }

        protected override void SetItem(int index, T item)
        {
            lock (sync)
            {
                base.SetItem(index, item);
            }
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            lock (sync)
            {
                base.MoveItem(oldIndex, newIndex);
            }
        }

        protected override void ClearItems()
        {
            lock (sync)
            {
                base.ClearItems();
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            Notify(() => base.OnCollectionChanged(e),
                () => base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)));
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            Notify(() => base.OnPropertyChanged(e), () => base.OnPropertyChanged(e));
        }

        /// <summary>
        /// Raises now on the creating thread (or without a synchronization context), otherwise
        /// posts the other form to the creating thread; nothing while suspended.
        /// </summary>
        private void Notify(Action raise, Action raiseOnOwner)
        {
            if (!IsNotifying)
            {
                return;
            }
            if (context == null || Thread.CurrentThread.ManagedThreadId == ownerThreadId)
            {
                raise();
            }
            else
            {
                context.Post(_ => raiseOnOwner(), null);
            }
        }
    }

    public static class ObservableCollectionExtensions
    {
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                collection.Add(item);
            }
        }

        public static void RemoveRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                collection.Remove(item);
            }
        }

        /// <summary>
        /// Inserts the items at the start, keeping their order.
        /// </summary>
        public static void InsertToStartRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            var index = 0;
            foreach (var item in items.ToList())
            {
                collection.Insert(index++, item);
            }
        }
    }
}
