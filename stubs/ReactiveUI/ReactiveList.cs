// Stand-in for ReactiveUI's API as the program calls it: ReactiveList<T> (and the 4.x name
// ReactiveCollection<T>) with its collection interfaces. A list raises CollectionChanged and
// PropertyChanged like ObservableCollection, and exposes the same changes as observables
// (after add, before/after remove, Changed, CountChanged, ShouldReset, and ItemChanged for items that
// implement INotifyPropertyChanged while ChangeTrackingEnabled is on).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;

namespace ReactiveUI
{
    public interface IReactiveCollection<T> : IReadOnlyCollection<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        bool ChangeTrackingEnabled { get; set; }
        IObservable<T> ItemsAdded { get; }
        IObservable<T> BeforeItemsRemoved { get; }
        IObservable<T> ItemsRemoved { get; }
        IObservable<NotifyCollectionChangedEventArgs> Changing { get; }
        IObservable<NotifyCollectionChangedEventArgs> Changed { get; }
        IObservable<int> CountChanged { get; }
        IObservable<Unit> ShouldReset { get; }
        IObservable<IReactivePropertyChangedEventArgs<T>> ItemChanged { get; }
        IDisposable SuppressChangeNotifications();
        void Reset();
    }

    public interface IReadOnlyReactiveList<T> : IReactiveCollection<T>, IReadOnlyList<T>, IList
    {
        new int Count { get; }
        new T this[int index] { get; }
    }

    public interface IReactiveList<T> : IReactiveCollection<T>, IList<T>
    {
        new int Count { get; }
        void AddRange(IEnumerable<T> collection);
        void RemoveAll(IEnumerable<T> items);
        void RemoveRange(int index, int count);
        void Move(int oldIndex, int newIndex);
    }

    public interface IReactiveDerivedList<T> : IReadOnlyReactiveList<T>, IDisposable
    {
    }

    public class ReactiveList<T> : IReactiveList<T>, IReadOnlyReactiveList<T>, IList
    {
        // Range operations larger than this raise one Reset instead of one notice per item.
        const int ResetThreshold = 10;

        readonly List<T> items = new List<T>();
        readonly Subject<T> itemsAdded = new Subject<T>();
        readonly Subject<T> beforeItemsRemoved = new Subject<T>();
        readonly Subject<T> itemsRemoved = new Subject<T>();
        readonly Subject<NotifyCollectionChangedEventArgs> changing = new Subject<NotifyCollectionChangedEventArgs>();
        readonly Subject<NotifyCollectionChangedEventArgs> changed = new Subject<NotifyCollectionChangedEventArgs>();
        readonly Subject<int> countChanged = new Subject<int>();
        readonly Subject<IReactivePropertyChangedEventArgs<T>> itemChanged = new Subject<IReactivePropertyChangedEventArgs<T>>();
        readonly Dictionary<object, TrackedItem> tracked = new Dictionary<object, TrackedItem>(ReferenceComparer.Instance);
        bool changeTrackingEnabled;
        int suppressCount;
        int countAtSuppress;

        public ReactiveList()
        {
        }

        public ReactiveList(IEnumerable<T> initialContents)
        {
            if (initialContents != null)
                items.AddRange(initialContents);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public IObservable<T> ItemsAdded { get { return itemsAdded; } }
        public IObservable<T> BeforeItemsRemoved { get { return beforeItemsRemoved; } }
        public IObservable<T> ItemsRemoved { get { return itemsRemoved; } }
        public IObservable<NotifyCollectionChangedEventArgs> Changing { get { return changing; } }
        public IObservable<NotifyCollectionChangedEventArgs> Changed { get { return changed; } }
        public IObservable<IReactivePropertyChangedEventArgs<T>> ItemChanged { get { return itemChanged; } }

        public IObservable<int> CountChanged
        {
            get { return countChanged; }
        }

        public IObservable<Unit> ShouldReset
        {
            get { return changed.Where(x => x.Action == NotifyCollectionChangedAction.Reset).Select(_ => Unit.Default); }
        }

        public bool ChangeTrackingEnabled
        {
            get { return changeTrackingEnabled; }
            set
            {
                if (changeTrackingEnabled == value)
                    return;
                changeTrackingEnabled = value;
                if (value)
                {
                    foreach (var item in items)
                        Track(item);
                }
                else
                {
                    UntrackAll();
                }
            }
        }

        public int Count
        {
            get { return items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public T this[int index]
        {
            get { return items[index]; }
            set { SetItem(index, value); }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int BinarySearch(T item, IComparer<T> comparer)
        {
            return items.BinarySearch(item, comparer);
        }

        public int IndexOf(T item)
        {
            return items.IndexOf(item);
        }

        public bool Contains(T item)
        {
            return items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public void Add(T item)
        {
            InsertItem(items.Count, item);
        }

        public void Insert(int index, T item)
        {
            InsertItem(index, item);
        }

        public bool Remove(T item)
        {
            var index = items.IndexOf(item);
            if (index < 0)
                return false;
            RemoveItem(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            RemoveItem(index);
        }

        public void Clear()
        {
            ClearItems();
        }

        public void Move(int oldIndex, int newIndex)
        {
            MoveItem(oldIndex, newIndex);
        }

        public void AddRange(IEnumerable<T> collection)
        {
            var index = items.Count;
            var toAdd = collection.ToList();
            // ReactiveUI's own list takes the Reset path only when the batch has more than ten
            // items and is also large relative to the list's count before the change (its
            // ResetChangeThreshold). This stub checks the batch size alone, here and in RemoveAll
            // and RemoveRange. So with this stub, removing 11 items from a list of 1000 raises one
            // Reset, where ReactiveUI raises a notice for each item.
            using (toAdd.Count > ResetThreshold ? SuppressChangeNotifications() : Disposable.Empty)
            {
                foreach (var item in toAdd)
                    InsertItem(index++, item);
            }
        }

        public void RemoveAll(IEnumerable<T> itemsToRemove)
        {
            var toRemove = itemsToRemove.ToList();
            using (toRemove.Count > ResetThreshold ? SuppressChangeNotifications() : Disposable.Empty)
            {
                foreach (var item in toRemove)
                    Remove(item);
            }
        }

        public void RemoveRange(int index, int count)
        {
            using (count > ResetThreshold ? SuppressChangeNotifications() : Disposable.Empty)
            {
                for (int i = 0; i < count; i++)
                    RemoveItem(index);
            }
        }

        public virtual void Reset()
        {
            RaiseReset();
        }

        // Changes made while suppressed are announced together as one Reset when the last
        // suppression ends.
        public IDisposable SuppressChangeNotifications()
        {
            if (suppressCount++ == 0)
                countAtSuppress = items.Count;

            return Disposable.Create(() =>
            {
                if (--suppressCount == 0)
                    RaiseReset();
            });
        }

        protected bool NotificationsEnabled
        {
            get { return suppressCount == 0; }
        }

        protected virtual void InsertItem(int index, T item)
        {
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index);
            if (NotificationsEnabled)
            {
                changing.OnNext(args);
            }

            items.Insert(index, item);
            if (changeTrackingEnabled)
                Track(item);

            if (NotificationsEnabled)
            {
                RaiseChanged(args, true);
                itemsAdded.OnNext(item);
            }
        }

        protected virtual void RemoveItem(int index)
        {
            var item = items[index];
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index);
            if (NotificationsEnabled)
            {
                beforeItemsRemoved.OnNext(item);
                changing.OnNext(args);
            }

            items.RemoveAt(index);
            if (changeTrackingEnabled)
                Untrack(item);

            if (NotificationsEnabled)
            {
                RaiseChanged(args, true);
                itemsRemoved.OnNext(item);
            }
        }

        protected virtual void SetItem(int index, T item)
        {
            var old = items[index];
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, old, index);
            if (NotificationsEnabled)
            {
                beforeItemsRemoved.OnNext(old);
                changing.OnNext(args);
            }

            items[index] = item;
            if (changeTrackingEnabled)
            {
                Untrack(old);
                Track(item);
            }

            if (NotificationsEnabled)
            {
                RaiseChanged(args, false);
                itemsRemoved.OnNext(old);
                itemsAdded.OnNext(item);
            }
        }

        protected virtual void MoveItem(int oldIndex, int newIndex)
        {
            var item = items[oldIndex];
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, item, newIndex, oldIndex);
            if (NotificationsEnabled)
                changing.OnNext(args);

            items.RemoveAt(oldIndex);
            items.Insert(newIndex, item);

            if (NotificationsEnabled)
                RaiseChanged(args, false);
        }

        protected virtual void ClearItems()
        {
            var old = items.ToList();
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
            if (NotificationsEnabled)
            {
                foreach (var item in old)
                    beforeItemsRemoved.OnNext(item);
                changing.OnNext(args);
            }

            items.Clear();
            UntrackAll();

            if (NotificationsEnabled)
            {
                RaiseChanged(args, old.Count > 0);
                foreach (var item in old)
                    itemsRemoved.OnNext(item);
            }
        }

        void RaiseReset()
        {
            if (changeTrackingEnabled)
            {
                UntrackAll();
                foreach (var item in items)
                    Track(item);
            }

            RaiseChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset), countAtSuppress != items.Count);
        }

        void RaiseChanged(NotifyCollectionChangedEventArgs args, bool countChanged)
        {
            var collectionChanged = CollectionChanged;
            if (collectionChanged != null)
                collectionChanged(this, args);

            countAtSuppress = items.Count;
            if (countChanged)
                RaisePropertyChanged("Count");
            RaisePropertyChanged("Item[]");
            changed.OnNext(args);
            if (countChanged)
                this.countChanged.OnNext(items.Count);
        }

        void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        void Track(T item)
        {
            var notifying = item as INotifyPropertyChanged;
            if (notifying == null)
                return;

            TrackedItem entry;
            if (tracked.TryGetValue(notifying, out entry))
            {
                entry.References++;
                return;
            }

            PropertyChangedEventHandler handler = (sender, e) =>
            {
                if (NotificationsEnabled)
                    itemChanged.OnNext(new ReactivePropertyChangedEventArgs<T>(item, e.PropertyName));
            };
            notifying.PropertyChanged += handler;
            tracked.Add(notifying, new TrackedItem { References = 1, Subscription = Disposable.Create(() => notifying.PropertyChanged -= handler) });
        }

        void Untrack(T item)
        {
            TrackedItem entry;
            if (item == null || !tracked.TryGetValue(item, out entry))
                return;
            if (--entry.References > 0)
                return;
            entry.Subscription.Dispose();
            tracked.Remove(item);
        }

        void UntrackAll()
        {
            foreach (var entry in tracked.Values)
                entry.Subscription.Dispose();
            tracked.Clear();
        }

        class TrackedItem
        {
            public int References;
            public IDisposable Subscription;
        }

        sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        bool IList.IsReadOnly
        {
            get { return IsReadOnly; }
        }

        object IList.this[int index]
        {
            get { return this[index]; }
            set { this[index] = (T)value; }
        }

        int IList.Add(object value)
        {
            Add((T)value);
            return Count - 1;
        }

        bool IList.Contains(object value)
        {
            return value is T && Contains((T)value);
        }

        int IList.IndexOf(object value)
        {
            return value is T ? IndexOf((T)value) : -1;
        }

        void IList.Insert(int index, object value)
        {
            Insert(index, (T)value);
        }

        void IList.Remove(object value)
        {
            if (value is T)
                Remove((T)value);
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return this; }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)items).CopyTo(array, index);
        }
    }

    public class ReactiveCollection<T> : ReactiveList<T>
    {
        public ReactiveCollection()
        {
        }

        public ReactiveCollection(IEnumerable<T> initialContents)
            : base(initialContents)
        {
        }
    }
}
