/*
 * Loads and saves the list of tracked repositories in the local-machine cache under one fixed key,
 * stored as an array of CachedRepository records. Loading turns each record into a RepositoryModel
 * and, for hosted repositories, attaches the host matching its clone URL. Saving converts models
 * back through GetCachedRepositoryData. A failed load marks the cache invalid. After that, a save
 * of an empty list writes nothing until a non-empty list is saved. It is exported as a shared
 * part, so one instance and its isValid flag serve every importer.
 */
namespace GitHub.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Linq;
    using Akavache;
    using GitHub.Extensions;
    using GitHub.Helpers;
    using GitHub.Primitives;
    using GitHub.ViewModels;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IRepositoryCache))]
    public class RepositoryCache : IRepositoryCache
    {
        public const string TrackedRepositoriesCacheKey = "tracked-repositories";

        readonly ISharedCache sharedCache;
        readonly IAppContext appContext;
        readonly IRepositoryHosts repositoryHosts;

        /// <summary>
        /// Cleared when a load fails and set again by any save that goes on to write.
        /// </summary>
        private bool isValid = true;

        [ImportingConstructor]
        public RepositoryCache(ISharedCache sharedCache, IAppContext appContext, IRepositoryHosts repositoryHosts)
        {
            Ensure.ArgumentNotNull(sharedCache, "sharedCache");
            Ensure.ArgumentNotNull(appContext, "appContext");
            Ensure.ArgumentNotNull(repositoryHosts, "repositoryHosts");

            this.sharedCache = sharedCache;
            this.appContext = appContext;
            this.repositoryHosts = repositoryHosts;
        }

        public IObservable<IRepositoryModel> LoadFromCache()
        {
            // Defer postpones the cache read until subscription, so each subscriber reads afresh.
            // A missing key counts as an empty list, so a first run yields no items instead of an
            // error.
            return Observable.Defer(() => {
                return sharedCache.LocalMachine.GetObject<CachedRepository[]>(TrackedRepositoriesCacheKey)
                    .Catch((KeyNotFoundException ke) => Observable.Return(new CachedRepository[0]));
            })
            .SelectMany(cached => cached.Select(ToRepositoryModel))
            .Catch((Exception ex) => {
                // Any other failure, including one raised while converting a record, marks the
                // cache invalid and is passed on to the subscriber.
                isValid = false;
                return Observable.Throw<IRepositoryModel>(ex);
            });
        }

        RepositoryModel ToRepositoryModel(CachedRepository cachedRepository)
        {
            Ensure.ArgumentNotNull(cachedRepository, "cachedRepository");
            var repository = new RepositoryModel(cachedRepository, appContext);
            // The host lookup runs only for hosted repositories that have a clone URL. If no host
            // matches, the model is returned without a host update.
            if (repository.CloneUrl != null && repository.IsHosted) {
                var repositoryHost = repositoryHosts.GetHostForUrl(repository.CloneUrl);
                if (repositoryHost != null) {
                    repository.UpdateRepositoryHost(repositoryHost);
                }
            }
            return repository;
        }

        public IObservable<Unit> SaveToCache(IReadOnlyList<IRepositoryModel> repositories)
        {
            Ensure.ArgumentNotNull(repositories, "repositories");

            return Observable.Defer(() => {
                // Example: after a failed load, saving zero repositories returns Unit at once and
                // leaves the stored entry untouched. Saving one or more repositories writes them.
                if (!isValid && !repositories.Any())
                    return Observable.Return(Unit.Default);

                isValid = true;
                // Distinct removes repeated models, by their equality, before each one is
                // converted to cache data.
                var toSave = repositories
                    .Distinct()
                    .Select(repo => repo.GetCachedRepositoryData())
                    .ToArray();
                return sharedCache.LocalMachine
                    .InsertObject(TrackedRepositoriesCacheKey, toSave)
                    .PublishAsync();
            });
        }
    }
}
