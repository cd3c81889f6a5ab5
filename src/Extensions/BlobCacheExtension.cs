/*
 * Loads a cached array of items from an Akavache blob cache and wraps it in an indexed collection.
 * When nothing is stored yet, it falls back to an empty array.
 */
using System;
using System.ComponentModel;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Linq;
using Akavache;
using GitHub.Helpers;

namespace GitHub.Extensions
{
    public static class BlobCacheExtension
    {
        public static IObservable<IndexedCollection<TItem, TPrimary, TSecondary>> LoadIndexedCollectionFromCache<TItem, TPrimary, TSecondary>(this IBlobCache cache)
            where TItem : class, IIndexable<TPrimary, TSecondary>, INotifyPropertyChanged
            where TSecondary : class
        {
			Ensure.ArgumentNotNull(cache, "cache");

			// The cache key is the full name of the item array type, so each item type has one
			// entry. On a miss, the empty array is fetched, stored under that key and wrapped.
			return cache.GetOrFetchObject(
				typeof(TItem[]).FullName,
				() => Observable.Return(new TItem[] { })
			).Select(items => new IndexedCollection<TItem, TPrimary, TSecondary>(items));
        }
    }
}
