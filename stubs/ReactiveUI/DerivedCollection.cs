// Stand-in for ReactiveUI's API as the program calls it: CreateDerivedCollection and the
// ReactiveDerivedCollection<T> it returns, which follows its source (adds, removes, moves, replaces,
// resets, and item property changes when the source tracks them) through an optional filter and
// order; plus OrderedComparer for building the orderers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;

namespace ReactiveUI
{
    internal interface IDerivation
    {
        void Rebuild();
        IDisposable Connect();
    }

    public class ReactiveDerivedCollection<T> : ReactiveList<T>, IReactiveDerivedList<T>
    {
        readonly IDerivation derivation;
        IDisposable connection;
        bool updating;

        internal ReactiveDerivedCollection(Func<ReactiveDerivedCollection<T>, IDerivation> derive)
        {
            derivation = derive(this);
            derivation.Rebuild();
            connection = derivation.Connect();
        }

        // Re-reads the whole source through the filter and order.
        public override void Reset()
        {
            derivation.Rebuild();
        }

        public void Dispose()
        {
            connection.Dispose();
            connection = Disposable.Empty;
        }

        internal void Update(Action change)
        {
            updating = true;
            try
            {
                change();
            }
            finally
            {
                updating = false;
            }
        }

        internal void ReplaceAll(IList<T> values)
        {
            if (values.Count == Count && values.Select((x, i) => Same(x, this[i])).All(x => x))
                return;

            Update(() =>
            {
                using (SuppressChangeNotifications())
                {
                    Clear();
                    foreach (var value in values)
                        Add(value);
                }
            });
        }

        internal static bool Same(T x, T y)
        {
            return typeof(T).IsValueType ? EqualityComparer<T>.Default.Equals(x, y) : ReferenceEquals(x, y);
        }

        void EnsureUpdating()
        {
            if (!updating)
                throw new InvalidOperationException("A derived collection follows its source and cannot be changed directly.");
        }

        protected override void InsertItem(int index, T item)
        {
            EnsureUpdating();
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            EnsureUpdating();
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            EnsureUpdating();
            base.SetItem(index, item);
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            EnsureUpdating();
            base.MoveItem(oldIndex, newIndex);
        }

        protected override void ClearItems()
        {
            EnsureUpdating();
            base.ClearItems();
        }
    }

    public static class ReactiveCollectionMixins
    {
        public static ReactiveDerivedCollection<TNew> CreateDerivedCollection<T, TNew>(this IEnumerable<T> This,
            Func<T, TNew> selector,
            Func<T, bool> filter = null,
            Func<TNew, TNew, int> orderer = null)
        {
            return This.CreateDerivedCollection(selector, filter, orderer, (IObservable<object>)null);
        }

        public static ReactiveDerivedCollection<TNew> CreateDerivedCollection<T, TNew, TDontCare>(this IEnumerable<T> This,
            Func<T, TNew> selector,
            Func<T, bool> filter = null,
            Func<TNew, TNew, int> orderer = null,
            IObservable<TDontCare> signalReset = null,
            IScheduler scheduler = null)
        {
            IObservable<Unit> resets = null;
            if (signalReset != null)
                resets = (scheduler != null ? signalReset.ObserveOn(scheduler) : signalReset).Select(_ => Unit.Default);
            return new ReactiveDerivedCollection<TNew>(target => new Derivation<T, TNew>(This, target, selector, filter, orderer, resets));
        }

        sealed class Derivation<TSource, TNew> : IDerivation
        {
            readonly IEnumerable<TSource> source;
            readonly ReactiveDerivedCollection<TNew> target;
            readonly Func<TSource, TNew> selector;
            readonly Func<TSource, bool> filter;
            readonly Func<TNew, TNew, int> orderer;
            readonly IObservable<Unit> signalReset;
            readonly List<Entry> mirror = new List<Entry>();

            public Derivation(IEnumerable<TSource> source, ReactiveDerivedCollection<TNew> target, Func<TSource, TNew> selector, Func<TSource, bool> filter, Func<TNew, TNew, int> orderer, IObservable<Unit> signalReset)
            {
                this.signalReset = signalReset;
                this.source = source;
                this.target = target;
                this.selector = selector;
                this.filter = filter ?? (_ => true);
                this.orderer = orderer;
            }

            class Entry
            {
                public TSource Source;
                public bool Included;
                public bool HasValue;
                public TNew Value;
            }

            public IDisposable Connect()
            {
                var subscriptions = new CompositeDisposable();

                var notifying = source as INotifyCollectionChanged;
                if (notifying != null)
                {
                    NotifyCollectionChangedEventHandler handler = (sender, e) => OnSourceChanged(e);
                    notifying.CollectionChanged += handler;
                    subscriptions.Add(Disposable.Create(() => notifying.CollectionChanged -= handler));
                }

                var reactive = source as IReactiveCollection<TSource>;
                if (reactive != null)
                    subscriptions.Add(reactive.ItemChanged.Subscribe(x => OnItemChanged(x.Sender)));

                if (signalReset != null)
                    subscriptions.Add(signalReset.Subscribe(_ => Rebuild()));

                return subscriptions;
            }

            // Values already made for a source item are kept, so the selector runs once per item.
            public void Rebuild()
            {
                var previous = new Dictionary<object, Queue<Entry>>(SourceComparer.Instance);
                foreach (var entry in mirror.Where(x => x.Source != null))
                {
                    Queue<Entry> queue;
                    if (!previous.TryGetValue(entry.Source, out queue))
                        previous.Add(entry.Source, queue = new Queue<Entry>());
                    queue.Enqueue(entry);
                }

                mirror.Clear();
                foreach (var item in source.ToList())
                {
                    Queue<Entry> queue;
                    var entry = item != null && previous.TryGetValue(item, out queue) && queue.Count > 0
                        ? queue.Dequeue()
                        : new Entry { Source = item };
                    entry.Included = filter(item);
                    EnsureValue(entry);
                    mirror.Add(entry);
                }

                var values = mirror.Where(x => x.Included).Select(x => x.Value);
                if (orderer != null)
                    values = values.OrderBy(x => x, Comparer<TNew>.Create((x, y) => orderer(x, y)));
                target.ReplaceAll(values.ToList());
            }

            void OnSourceChanged(NotifyCollectionChangedEventArgs e)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        if (e.NewStartingIndex < 0 || mirror.Count + e.NewItems.Count != source.Count())
                            break;
                        for (int i = 0; i < e.NewItems.Count; i++)
                            InsertSource(e.NewStartingIndex + i, (TSource)e.NewItems[i]);
                        return;

                    case NotifyCollectionChangedAction.Remove:
                        if (e.OldStartingIndex < 0 || mirror.Count - e.OldItems.Count != source.Count())
                            break;
                        for (int i = 0; i < e.OldItems.Count; i++)
                            RemoveSource(e.OldStartingIndex);
                        return;

                    case NotifyCollectionChangedAction.Replace:
                        if (e.NewStartingIndex < 0 || e.OldItems.Count != 1 || e.NewItems.Count != 1)
                            break;
                        RemoveSource(e.NewStartingIndex);
                        InsertSource(e.NewStartingIndex, (TSource)e.NewItems[0]);
                        return;

                    case NotifyCollectionChangedAction.Move:
                        if (e.OldStartingIndex < 0 || e.NewStartingIndex < 0 || e.OldItems.Count != 1)
                            break;
                        MoveSource(e.OldStartingIndex, e.NewStartingIndex);
                        return;
                }

                Rebuild();
            }

            void InsertSource(int index, TSource item)
            {
                var entry = new Entry { Source = item, Included = filter(item) };
                mirror.Insert(index, entry);
                if (!entry.Included)
                    return;
                EnsureValue(entry);
                var position = PositionFor(index, entry.Value);
                target.Update(() => target.Insert(position, entry.Value));
            }

            void RemoveSource(int index)
            {
                var entry = mirror[index];
                var position = entry.Included ? TargetIndexOf(index, entry) : -1;
                mirror.RemoveAt(index);
                if (position >= 0)
                    target.Update(() => target.RemoveAt(position));
            }

            void MoveSource(int oldIndex, int newIndex)
            {
                var entry = mirror[oldIndex];
                if (!entry.Included || orderer != null)
                {
                    mirror.RemoveAt(oldIndex);
                    mirror.Insert(newIndex, entry);
                    return;
                }

                var from = TargetIndexOf(oldIndex, entry);
                mirror.RemoveAt(oldIndex);
                mirror.Insert(newIndex, entry);
                var to = CountIncludedBefore(newIndex);
                if (from >= 0 && from != to)
                    target.Update(() => target.Move(from, to));
            }

            void OnItemChanged(TSource item)
            {
                for (int i = 0; i < mirror.Count; i++)
                {
                    var entry = mirror[i];
                    if (!SourceComparer.Instance.Equals(entry.Source, item))
                        continue;

                    var include = filter(item);
                    if (entry.Included && !include)
                    {
                        var position = TargetIndexOf(i, entry);
                        entry.Included = false;
                        if (position >= 0)
                            target.Update(() => target.RemoveAt(position));
                    }
                    else if (!entry.Included && include)
                    {
                        entry.Included = true;
                        EnsureValue(entry);
                        var position = PositionFor(i, entry.Value);
                        target.Update(() => target.Insert(position, entry.Value));
                    }
                    else if (entry.Included && orderer != null)
                    {
                        var from = TargetIndexOf(i, entry);
                        if (from < 0 || IsInOrder(from))
                            continue;
                        target.Update(() => target.RemoveAt(from));
                        var to = PositionFor(i, entry.Value);
                        target.Update(() => target.Insert(to, entry.Value));
                    }
                }
            }

            void EnsureValue(Entry entry)
            {
                if (!entry.Included || entry.HasValue)
                    return;
                entry.Value = selector(entry.Source);
                entry.HasValue = true;
            }

            bool IsInOrder(int index)
            {
                var value = target[index];
                return (index == 0 || orderer(target[index - 1], value) <= 0)
                    && (index == target.Count - 1 || orderer(value, target[index + 1]) <= 0);
            }

            // Without an orderer the derived list keeps the source order; with one, a new value goes
            // after the values that sort equal to it.
            int PositionFor(int mirrorIndex, TNew value)
            {
                if (orderer == null)
                    return CountIncludedBefore(mirrorIndex);

                int low = 0, high = target.Count;
                while (low < high)
                {
                    var mid = (low + high) / 2;
                    if (orderer(target[mid], value) <= 0)
                        low = mid + 1;
                    else
                        high = mid;
                }
                return low;
            }

            int TargetIndexOf(int mirrorIndex, Entry entry)
            {
                if (orderer == null)
                    return CountIncludedBefore(mirrorIndex);

                for (int i = 0; i < target.Count; i++)
                {
                    if (ReactiveDerivedCollection<TNew>.Same(target[i], entry.Value))
                        return i;
                }
                return -1;
            }

            int CountIncludedBefore(int mirrorIndex)
            {
                int count = 0;
                for (int i = 0; i < mirrorIndex; i++)
                {
                    if (mirror[i].Included)
                        count++;
                }
                return count;
            }
        }

        sealed class SourceComparer : IEqualityComparer<object>
        {
            public static readonly SourceComparer Instance = new SourceComparer();

            public new bool Equals(object x, object y)
            {
                if (x != null && x.GetType().IsValueType)
                    return x.Equals(y);
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return obj != null && obj.GetType().IsValueType ? obj.GetHashCode() : RuntimeHelpers.GetHashCode(obj);
            }
        }
    }

    public static class OrderedComparer
    {
        public static IComparer<T> ThenBy<T, TValue>(this IComparer<T> parent, Func<T, TValue> selector, IComparer<TValue> comparer = null)
        {
            return Chain(parent, selector, comparer, false);
        }

        public static IComparer<T> ThenByDescending<T, TValue>(this IComparer<T> parent, Func<T, TValue> selector, IComparer<TValue> comparer = null)
        {
            return Chain(parent, selector, comparer, true);
        }

        internal static IComparer<T> Chain<T, TValue>(IComparer<T> parent, Func<T, TValue> selector, IComparer<TValue> comparer, bool descending)
        {
            var values = comparer ?? Comparer<TValue>.Default;
            return Comparer<T>.Create((x, y) =>
            {
                var result = parent != null ? parent.Compare(x, y) : 0;
                if (result != 0)
                    return result;
                result = values.Compare(selector(x), selector(y));
                return descending ? -result : result;
            });
        }
    }

    public static class OrderedComparer<T>
    {
        public static IComparer<T> OrderBy<TValue>(Func<T, TValue> selector, IComparer<TValue> comparer = null)
        {
            return OrderedComparer.Chain(null, selector, comparer, false);
        }

        public static IComparer<T> OrderByDescending<TValue>(Func<T, TValue> selector, IComparer<TValue> comparer = null)
        {
            return OrderedComparer.Chain(null, selector, comparer, true);
        }
    }
}
