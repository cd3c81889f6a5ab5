using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using Akavache;
using GitHub.Helpers;
using System.Diagnostics.CodeAnalysis;

namespace GitHub.Extensions
{
    /// <summary>
    /// Container for collection items with random access based on a unique identifier.
    /// </summary>
    /// <typeparam name="TItem">The type of the items in the collection.</typeparam>
    /// <typeparam name="TPrimary">The type of the primary indexer; it must be unique and cannot be null.</typeparam>
    /// <typeparam name="TSecondary">The type of the secondary indexer; it must be unique if it's not null.</typeparam>
    [SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes", Justification = "Not important right now.")]
    public class IndexedCollection<TItem, TPrimary, TSecondary>
        where TItem : class, IIndexable<TPrimary, TSecondary>, INotifyPropertyChanged
        where TSecondary : class
    {
        /// <summary>
        /// Guards both dictionaries so that an item and its secondary key are added or removed
        /// together.
        /// </summary>
        readonly object sync = new object();

        public IndexedCollection()
        {
            PrimaryIndex = new Dictionary<TPrimary, TItem>();
            SecondaryIndex = new Dictionary<TSecondary, TItem>();
        }

        /// <summary>
        /// Null items are dropped; duplicate primary keys make ToDictionary throw.
        /// </summary>
        internal IndexedCollection(IEnumerable<TItem> items) : this((items ?? Enumerable.Empty<TItem>()).WhereNotNull().ToDictionary(r => r.Index))
        {
        }

        IndexedCollection(Dictionary<TPrimary, TItem> primaryIndex)
        {
            PrimaryIndex = primaryIndex;
            // Items without a secondary key are left out of the secondary index; duplicate
            // secondary keys throw.
            SecondaryIndex = primaryIndex.Values.Where(r => r != null && r.Index2 != null).ToDictionary(r => r.Index2);
        }

        public IEnumerable<TItem> Items
        {
            get { return PrimaryIndex.Values; }
        }

        /// <summary>
        /// Counts by enumerating the values instead of reading the dictionary count, and does not
        /// take the lock.
        /// </summary>
        public int Count { get { return Items.Count(); } }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "We'll fix this as we need to make changes.")]
        public Dictionary<TPrimary, TItem> PrimaryIndex { get; set; }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "We'll fix this as we need to make changes.")]
        public Dictionary<TSecondary, TItem> SecondaryIndex { get; set; }

        public virtual void Add(TItem item)
        {
            Ensure.ArgumentNotNull(item, "item");

            lock (sync)
            {
                // Throws on a duplicate primary key before touching the secondary index, but a
                // duplicate secondary key throws after the primary entry has already been added.
                PrimaryIndex.Add(item.Index, item);
                if (item.Index2 != null)
                    SecondaryIndex.Add(item.Index2, item);
            }
        }

        public virtual void Clear()
        {
            lock (sync)
            {
                PrimaryIndex.Clear();
                SecondaryIndex.Clear();
            }
        }

        public virtual void Remove(TItem item)
        {
            Ensure.ArgumentNotNull(item, "item");

            lock (sync)
            {
                // Removes by the item's current keys; if those changed after Add, the old entries
                // are left behind.
                PrimaryIndex.Remove(item.Index);
                if (item.Index2 != null)
                    SecondaryIndex.Remove(item.Index2);
            }
        }

        /// <summary>
        /// Saves the items.
        /// </summary>
        /// <param name="cache">Cache to save into.</param>
        /// <param name="filter">Filter to apply, saves all items if null is passed.</param>
        /// <returns>Returns an observable</returns>
        public IObservable<Unit> SaveToCache(IBlobCache cache, Func<TItem, bool> filter = null)
        {
            Ensure.ArgumentNotNull(cache, "cache");

            return ObservableEx.Try(() =>
            {
                // Copy TItem[] within a lock to ensure no other threads modify items during this time
                TItem[] items;
                lock (sync)
                {
                    // A null filter keeps every item.
                    items = Items.Where(filter ?? (_ => true)).ToArray();
                }

                // The cache key is the array type's full name, so each item type has one cache
                // entry and a save replaces the previous one. The insert is attempted up to 10
                // times.
                return ObservableEx.StartWithRetry(() => cache.InsertObject(typeof(TItem[]).FullName, items), 10);
            });
        }
    }
}
