using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using NLog;
using System.Reactive.Concurrency;
using ReactiveUI;
using System.Reactive.Linq;

namespace GitHub.Extensions {
	/// <summary>
	/// A collection of items that can kept in sync with an source collection. An optional filter
	/// and/or sort order can also be provided.
	/// </summary>
	/// <typeparam name="T">The type of object being tracked with this collection.</typeparam>
	public class SelectableCollectionView<T> : SelectionCollectionHelper<T> where T : class, ISelectable {
		readonly Func<T, bool> filter;
		readonly IComparer<T> order;
		readonly IEnumerable<T> source;

		/// <summary>
		/// Creates a new SelectableCollectionView instance.
		/// </summary>
		/// <param name="source">The source of items to track.</param>
		/// <param name="filter">A filter on the source&gt;.</param>
		/// <param name="order">The order to sort items in.</param>
		public SelectableCollectionView(IEnumerable<T> source = null, Func<T, bool> filter = null, IComparer<T> order = null) {
			// A null source is treated as empty, so FetchItems and the notification wiring never
			// see null.
			this.source = source ?? Enumerable.Empty<T>();

			// With no filter every source item is kept.
			this.filter = filter ?? ( _ => true );
			this.order = order;

			// Items are loaded before the handlers are wired, so changes raised during wiring are
			// applied on top of the first load.
			this.FetchItems();
			this.WireNotificationHandlers();
		}

		/// <summary>
		/// Adds a new item in the collection, ordered according to the specified sort order.
		/// </summary>
		/// <param name="item"></param>
		void AddItem(T item) {
			this.Items.Insert(this.GetNewIndexFor(item), item);
		}

		/// <summary>
		/// Call this method is you need to reload the data from the source (e.g. a filter or order
		/// has changed).
		/// </summary>
		void FetchItems() {
			var updated = source.Where(filter);

			if (order != null) {
				// Sorting uses the supplied comparer on the items themselves as keys.
				updated = updated.OrderBy(a => a, order);
			}

			// Items is cleared at once, but the new items arrive later on the deferred scheduler,
			// so the list is briefly empty.
			this.Items.Clear();

			// The first item is selected only after every item has been added; an empty result
			// selects null.
			updated.ToObservable(RxApp.DeferredScheduler)
				.Subscribe(AddItem, () => SelectedItem = Items.FirstOrDefault());
		}

		int GetNewIndexFor(T item) {
			// No sort order -> append to the end.
			if (order == null) {
				return this.Items.Count;
			}

			// BinarySearch uses the sort order, so a missing item gives the bitwise complement of
			// its insertion point.
			var index = this.Items.ToList().BinarySearch(item, order);

			// Item exists in current order.
			if (index >= 0) {
				return index;
			}

			// For a missing item this yields the insertion point that keeps the sort order.
			var inverted = Math.Abs(index + 1);
			return inverted;
		}

		/// <summary>
		/// Indicates whether the specific notification means that new items have appeared.
		/// </summary>
		/// <param name="notification"> A notification that needs to be understood. </param>
		/// <returns> Whether new items need to be added to the collection. </returns>
		static bool HasItemsToAdd(NotifyCollectionChangedEventArgs notification) {
			// Replace counts as both an add and a remove, so the new items are inserted and the
			// old ones taken out.
			return notification.Action == NotifyCollectionChangedAction.Add || notification.Action == NotifyCollectionChangedAction.Replace;
		}

		/// <summary>
		/// Indicates whether the specific notification means that items have
		/// been removed.
		/// </summary>
		/// <param name="notification">A notification that needs to be understood.</param>
		/// <returns>Whether items have been removed from the collection.</returns>
		static bool HasItemsToRemove(NotifyCollectionChangedEventArgs notification) {
			return notification.Action == NotifyCollectionChangedAction.Remove || notification.Action == NotifyCollectionChangedAction.Replace;
		}

		/// <summary>
		/// Removes an item from the collection (if present).
		/// </summary>
		/// <param name="item"></param>
		void RemoveItem(T item) {
			var index = this.Items.IndexOf(item);

			if (index >= 0) {
				// Only the first equal match is removed; a duplicate stays in the list.
				this.Items.RemoveAt(index);
			}
		}

		/// <summary>
		/// Sets up event handlers that keep this collection in sync with its source.
		/// </summary>
		void WireNotificationHandlers() {
			var incc = source as INotifyCollectionChanged;
			// A source without change notifications raises nothing; its items come from the first
			// load only.
			var notifications = incc == null
				? Observable.Empty<NotifyCollectionChangedEventArgs>()
				: Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(x => incc.CollectionChanged += x, x => incc.CollectionChanged -= x)
					.Select(x => x.EventArgs);

			notifications.Where(x => x.Action == NotifyCollectionChangedAction.Reset)
				.ObserveOn(RxApp.DeferredScheduler)
				.Subscribe(_ => FetchItems());

			// Keep the collection up-to-date with filtered item changes.
			notifications.Where(HasItemsToAdd)
				.SelectMany(x => x.NewItems.Cast<T>())
				.Where(filter)
				.ObserveOn(RxApp.DeferredScheduler)
				.Subscribe(AddItem);

			// Removals are not filtered, since RemoveItem ignores items that are not present.
			notifications.Where(HasItemsToRemove)
				.SelectMany(x => x.OldItems.Cast<T>())
				.ObserveOn(RxApp.DeferredScheduler)
				.Subscribe(RemoveItem);
		}
	}
}
