using System;
using System.Reactive.Linq;
using Akavache;

namespace GitHub.Extensions
{
    public static class BlobCacheRefreshExtensions
    {
        /// <summary>
        /// Gives the cached value, and when it is older than refreshInterval (or there is none)
        /// fetches a new one, stores it for maxCacheDuration and gives it too. So a stale value comes
        /// first and the fresh one after it.
        /// </summary>
        public static IObservable<T> GetAndRefreshObject<T>(this IBlobCache cache, string key, Func<IObservable<T>> fetchFunc,
            TimeSpan refreshInterval, TimeSpan maxCacheDuration)
        {
            var fetch = Observable.Defer(fetchFunc)
                .SelectMany(value =>
                {
                    var now = DateTimeOffset.Now;
                    return cache.InsertObject(key, new CachedValue<T> { Value = value, CreatedAt = now }, now + maxCacheDuration)
                        .Select(_ => value);
                });

            return Observable.Defer(() => cache.GetObject<CachedValue<T>>(key))
                .Catch<CachedValue<T>, Exception>(_ => Observable.Return<CachedValue<T>>(null))
                .SelectMany(cached =>
                {
                    if (cached == null)
                        return fetch;
                    if (cached.CreatedAt + refreshInterval > DateTimeOffset.Now)
                        return Observable.Return(cached.Value);
                    return Observable.Return(cached.Value).Concat(fetch);
                });
        }

        sealed class CachedValue<T>
        {
            public T Value { get; set; }
            public DateTimeOffset CreatedAt { get; set; }
        }
    }
}
