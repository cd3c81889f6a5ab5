/*
 * Keeps one shared, observable list of repository models, fills it from an IRepositoryCache and
 * writes it back whenever the list or one of its items changes. Callers add models through Merge,
 * which matches an incoming model against tracked ones by instance, hosted id, local .git path or
 * name, owner and clone URL, in that order. A match is updated in place; a miss is appended. Merge
 * and Remove check that they run on the UI thread, and Merge also subscribes there. A derived list
 * of cloning items backs the IsCloning property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using NLog;
using ReactiveUI;
using GitHub.Extensions;
using GitHub.Helpers;
using ReactiveUI.Legacy;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;
using System.Diagnostics.CodeAnalysis;

#pragma warning disable 67

namespace GitHub.Models
{
    [Export(typeof(ITrackedRepositories))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TrackedRepositories : ReactiveObject, ITrackedRepositories
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Orders models by Name alone, ordinal and case-insensitive, so "abc" and "ABC" compare
        /// equal and sort beside each other.
        /// </summary>
        static readonly IComparer<IRepositoryModel> nameComparer = OrderedComparer<IRepositoryModel>
            .OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase);

        readonly ObservableAsPropertyHelper<bool> isCloning;
        /// <summary>
        /// ChangeTrackingEnabled makes ItemChanged fire when a property of a contained model
        /// changes, which the auto-save pipeline listens to alongside CountChanged.
        /// </summary>
        readonly ReactiveList<IRepositoryModel> repositories = new ReactiveList<IRepositoryModel> { ChangeTrackingEnabled = true };
        readonly IReactiveDerivedList<IRepositoryModel> cloningOnly;

        /// <summary>
        /// Remove pushes every repository passed to it here, whether or not it was actually in the
        /// list.
        /// </summary>
        readonly Subject<IRepositoryModel> onRepositoryRemovedSubject = new Subject<IRepositoryModel>();
        readonly IRepositoryCache repositoryCache;
        readonly IDisposable autoSave;

        [ImportingConstructor]
        public TrackedRepositories(IRepositoryCache repositoryCache)
        {
            Ensure.ArgumentNotNull(repositoryCache, nameof(repositoryCache));

            this.repositoryCache = repositoryCache;

            // Adds, removals and item edits are merged and throttled on the task pool, so a burst
            // of changes produces one save. Changes at 0 s, 1 s and 2 s lead to a single
            // SaveToCache at about 5 s. Save errors are only logged as warnings.
            autoSave = repositories.CountChanged
                .Select(_ => repositories)
                .Merge(repositories.ItemChanged.Select(_ => repositories))
                .Throttle(TimeSpan.FromSeconds(3), RxApp.TaskpoolScheduler)
                .SelectMany(_ => SaveToCache())
                .Subscribe(
                    _ => { },
                    ex => log.Warn("Failed to save tracked repositories", ex));

            Repositories = repositories;

            // Keeps only the models whose IsCloning is true; IsCloning on this class is true
            // whenever that filtered list has at least one item.
            cloningOnly = repositories.CreateDerivedCollection(x => x, x => x.IsCloning);
            isCloning = cloningOnly
                .CountChanged
                .Select(x => x > 0)
                .ToProperty(this, x => x.IsCloning);
        }

        public bool IsCloning
        {
            get { return isCloning.Value; }
        }

        public IObservable<IRepositoryModel> Merge(IRepositoryModel repository)
        {
            // Defer delays the checks and the lookup until subscription. SubscribeOn moves that
            // subscription to the main thread, so the deferred body runs there, as
            // Ensure.OnUIThread requires.
            return Observable.Defer(() =>
            {
                Ensure.OnUIThread();
                Ensure.ArgumentNotNull(repository, nameof(repository));

                var existing = FindExistingRepositoryModel(repository);

                if (ReferenceEquals(repository, existing))
                {
                    return Observable.Return(repository);
                }

                if (existing == null)
                {
                    repositories.Add(repository);
                    return Observable.Return(repository);
                }

                // The existing tracked instance absorbs the incoming model's data and is then
                // returned, so callers get back the instance held in the list rather than the one
                // they passed.
                return existing.Update(repository)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .ContinueAfter(() => Observable.Return(existing));
            }).SubscribeOn(RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Each lookup is tried only if the previous one found nothing: same instance, then same Id
        /// and HostUri for hosted models, then same .git path for local ones, then same name, owner
        /// and clone host.
        /// </summary>
        public IRepositoryModel FindExistingRepositoryModel(IRepositoryModel repository)
        {
            IRepositoryModel existingRepository = repositories.Contains(repository) ?
                repository : null;

            return existingRepository ??
                       GetExistingHostedRepository(repository) ??
                       GetExistingLocalRepository(repository) ??
                       GetExistingRepositoryWithSameCloneUrl(repository);
        }

        public IObservable<Unit> Remove(IRepositoryModel repository)
        {
            return Observable.Defer(() =>
            {
                Ensure.OnUIThread();
                Ensure.ArgumentNotNull(repository, nameof(repository));

                // The subject notifies OnRepositoryRemoved subscribers after the list changes, so
                // they see the list without the repository.
                repositories.Remove(repository);
                onRepositoryRemovedSubject.OnNext(repository);

                return Observable.Return(Unit.Default);
            });
        }

        public IReadOnlyReactiveList<IRepositoryModel> Repositories { get; private set; }

        public IObservable<IRepositoryModel> OnRepositoryRemoved => onRepositoryRemovedSubject;

        public IObservable<Unit> ReloadFromCache()
        {
            Func<IRepositoryModel, bool> hasLocalRepository = repo => repo.HasLocal;

            // Only cached models with a local copy are kept. ToArray waits until the cache stream
            // completes, and the list is then replaced on the main thread.
            return repositoryCache.LoadFromCache()
                .Where(hasLocalRepository)
                .ToArray()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(cachedRepos =>
                {
                    // Suppressing notifications while the list is cleared and refilled keeps
                    // observers from seeing the empty intermediate state.
                    using (repositories.SuppressChangeNotifications())
                    {
                        repositories.Clear();
                        repositories.AddRange(cachedRepos);
                    }
                })
                .AsCompletion();
        }

        public IObservable<Unit> SaveAndReloadLocalsOnly(IRepositoryHost repositoryHost)
        {
            Ensure.OnUIThread();

            // Host information is removed from qualifying repositories without raising change
            // notifications, and the result is then written to the cache explicitly.
            using (repositories.SuppressChangeNotifications())
            {
                ConvertPrivateCollaboratorReposWithLocalToLocalOnly(repositoryHost);
            }

            return SaveToCache();
        }

        public IObservable<Unit> SaveToCache()
        {
            return repositoryCache.SaveToCache(repositories.ToArray());
        }

        IRepositoryModel GetExistingHostedRepository(IRepositoryModel repository)
        {
            // Non-hosted models have no meaningful Id, so they are never matched here.
            if (!repository.IsHosted) return null;

            return repositories.FirstOrDefault(r => r.Id == repository.Id
                                                    && r.HostUri.Equals(repository.HostUri));
        }

        IRepositoryModel GetExistingLocalRepository(IRepositoryModel repository)
        {
            if (!repository.HasLocal) return null;

            // The .git path comparison ignores case, so "C:\Repo\.git" and "c:\repo\.git" count as
            // the same repository.
            return repositories.FirstOrDefault(r => repository.LocalDotGitPath != null
                                                && repository.LocalDotGitPath.Equals(r.LocalDotGitPath, StringComparison.OrdinalIgnoreCase));
        }

        IRepositoryModel GetExistingRepositoryWithSameCloneUrl(IRepositoryModel repository)
        {
            if (!repository.HasRemote || repository.CloneUrl == null) return null;

            // Name and owner must both match case-insensitively, and IsSameHost must also hold
            // between the two clone URLs.
            return repositories.FirstOrDefault(r => string.Equals(r.Name, repository.Name, StringComparison.OrdinalIgnoreCase)
                                                    && string.Equals(r.Owner, repository.Owner, StringComparison.OrdinalIgnoreCase)
                                                    && r.CloneUrl != null && repository.CloneUrl.IsSameHost(r.CloneUrl));
        }

        void ConvertPrivateCollaboratorReposWithLocalToLocalOnly(IRepositoryHost repositoryHost)
        {
            // ToArray takes a snapshot of the matches before RemoveHostInformation changes them,
            // so the list is not enumerated while its items are being changed.
            repositories.Where(repository => IsPrivateLocalCollaboratorRepository(repositoryHost, repository))
                .ToArray()
                .ForEach(repository => repository.RemoveHostInformation());
        }

        static bool IsPrivateLocalCollaboratorRepository(IRepositoryHost repositoryHost, IRepositoryModel repository)
        {
            // A repository qualifies only if it is on this host's API address, has a local copy,
            // is a collaborator repository and is private. All four conditions must hold.
            return repository.HostUri == repositoryHost.Address.ApiUri
                && repository.HasLocal
                && repository.IsCollaborator
                && repository.IsPrivate;
        }

        internal static int SortByName(IRepositoryModel x, IRepositoryModel y)
        {
            // This sort doesn't care about whether things are hosted/local/whatever.
            // It's important to have a stable sort even for repos that are mostly duplicates (e.g.
            // one is hosted, the other is cloning) because reordering repos during quick navigate
            // is confusing.
            if (x == null || y == null)
                return 0;

            // When neither argument is null, an empty or null name throws instead of being
            // ordered.
            if (string.IsNullOrEmpty(x.Name) || string.IsNullOrEmpty(y.Name))
                throw new InvalidOperationException("Found a repository without a name. This should never happen!");

            return nameComparer.Compare(x, y);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            // Disposing the derived list and the auto-save subscription detaches them from the
            // list's change streams.
            cloningOnly.Dispose();
            autoSave.Dispose();
        }
    }
}
