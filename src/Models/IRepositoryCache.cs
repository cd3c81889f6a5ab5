/*
 * Persists repository models: loading streams them out of the cache, and saving writes a given
 * list.
 */
using System;
using System.Collections.Generic;
using System.Reactive;

namespace GitHub.Models
{
    public interface IRepositoryCache
    {
        IObservable<IRepositoryModel> LoadFromCache();
        IObservable<Unit> SaveToCache(IReadOnlyList<IRepositoryModel> repositories);
    }
}
