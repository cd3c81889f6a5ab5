/*
 * Keeps one combined list of repositories drawn from two keyed collections: remote ones keyed by a
 * numeric id plus a secondary key, and local-only ones keyed by strings. LoadFromCache builds a
 * group from the two cache stores. The Merge overloads queue work on RxApp.DeferredScheduler,
 * where InternalMerge reconciles each incoming repository against both indexes under a shared
 * lock, folding a local entry into its remote match where one exists. Any change to Items, or a
 * VoteForCachePersist call, restarts a three-second throttle that writes both collections back to
 * their stores. SaveAndReloadLocalsOnly keeps only repositories with a local copy, then saves at
 * once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using GitHub.Api;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.ViewModels;
using NLog;
using ReactiveUI;

namespace GitHub.Models
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Observables are automatically disposed OnComplete")]
    [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "manualCacheSave", Scope = "member", Target = "GitHub.Models.RepositoryGroup.#Dispose()", Justification = "Observables are automatically disposed OnComplete")]
    public class RepositoryGroup : SelectionCollectionHelper<IRepositoryModel>, IRepositoryGroup
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        protected IAppContext AppContext { get; private set; }

        protected ISharedCache SharedCache { get; private set; }

        public IndexedCollection<NonGitHubRepositoryModel, string, string> Locals { get; private set; }
        public IndexedCollection<GitHubRepositoryModel, int, string> Repos { get; private set; }

        public RepositoryGroup(IAppContext appContext) : this(appContext, null, null)
        { }

        /// <summary>
        /// Serializes InternalMerge and SaveAndReloadLocalsOnly, so that Repos, Locals and Items
        /// change together and the indexes and the combined list stay in step.
        /// </summary>
        readonly object gate = new object();
        /// <summary>
        /// Lets VoteForCachePersist feed the same throttled save as collection changes; the value
        /// pushed is never read.
        /// </summary>
        readonly Subject<object> manualCacheSave = new Subject<object>();

        /// <summary>
        /// Either collection may be null when nothing was cached. The base receives whatever
        /// exists, and each null is then replaced by an empty collection.
        /// </summary>
        RepositoryGroup(IAppContext appContext, IndexedCollection<GitHubRepositoryModel, int, string> repos, IndexedCollection<NonGitHubRepositoryModel, string, string> locals)
            : base(Concat(repos, locals))
        {
            Ensure.ArgumentNotNull(appContext, "appContext");

            AppContext = appContext;
            SharedCache = appContext.Get<ISharedCache>();
            Repos = repos ?? new IndexedCollection<GitHubRepositoryModel, int, string>();
            Locals = locals ?? new IndexedCollection<NonGitHubRepositoryModel, string, string>();

            // Without change tracking, ItemChanged would not fire for property edits inside items,
            // and such edits would never trigger a save.
            Items.ChangeTrackingEnabled = true;
            // A save happens only after three quiet seconds. For example, merges arriving one
            // second apart for ten seconds produce a single save about three seconds after the
            // last one. The save runs on the taskpool.
            Observable.Merge(
                Items.CollectionCountChanged.Select(_ => Items),
                Items.ItemChanged.Select(_ => Items),
                manualCacheSave)
                .Throttle(TimeSpan.FromSeconds(3), RxApp.TaskpoolScheduler)
                .Subscribe(x =>
                {
                    // A throw from SaveToCache is logged here rather than escaping from the
                    // subscription callback on the taskpool scheduler.
                    try
                    {
                        SaveToCache();
                    }
                    catch (Exception ex)
                    {
                        log.WarnException("Failed to save repos to cache on the throttled timer.", ex);
                    }
                });
        }

        /// <summary>
        /// Loads the repositories from the cache.
        /// </summary>
        /// <returns>Remote Repos and Local Only Repos.</returns>
        public static IRepositoryGroup LoadFromCache(IAppContext appContext)
        {
            Ensure.ArgumentNotNull(appContext, "appContext");
          
            // Zip pairs the two loads. DefaultIfEmpty turns an empty load into null, which the
            // constructor turns into an empty collection. First blocks until both loads have
            // produced a value.
            return Observable.Zip(
                    appContext.CurrentHost.Cache.UserAccount.LoadIndexedCollectionFromCache<GitHubRepositoryModel, int, string>().DefaultIfEmpty(),
                    appContext.Get<ISharedCache>().LocalMachine.LoadIndexedCollectionFromCache<NonGitHubRepositoryModel, string, string>().DefaultIfEmpty(),
                    (r, l) => new RepositoryGroup(appContext, r, l)).First();
        }

        public virtual void Merge(IEnumerable<GitHubRepository> repos)
        {
            // Each repository gets its own scheduled action, so other queued work can run between
            // them; no completion callback is passed.
            repos.ForEach(x => DoDeferredAction(() => InternalMerge(x), null));
        }

        public virtual void Merge(GitHubRepository repo)
        {
            Merge(repo, null);
        }

        public virtual void Merge(GitHubRepository repo, Action completed)
        {
            DoDeferredAction(() => InternalMerge(repo), completed);
        }

        public virtual void Merge(IEnumerable<NonGitHubRepositoryModel> repos, Action completed)
        {
            // Unlike the remote overload, the whole list is merged in one scheduled action, and
            // completed runs once, after all of them.
            DoDeferredAction(() => repos.ForEach(InternalMerge), completed);
        }

        public virtual void Merge(NonGitHubRepositoryModel repo)
        {
            Merge(repo, null);
        }

        public virtual void Merge(NonGitHubRepositoryModel repo, Action completed)
        {
            DoDeferredAction(() => InternalMerge(repo), completed);
        }

        public bool Remove(IRepositoryModel repository)
        {
            Ensure.ArgumentNotNull(repository, "repository");

            // Each as-cast yields null for the other type, and each private overload returns false
            // on null. The result is false only when the model is neither type. A repository of a
            // known type returns true even if it was not present.
            return Remove(repository as GitHubRepositoryModel) || Remove(repository as NonGitHubRepositoryModel);
        }

        private bool Remove(GitHubRepositoryModel repository)
        {
            if (repository == null)
            {
                return false;
            }

            // The keyed collection and Items are separate lists, so both must be updated.
            Repos.Remove(repository);
            Items.Remove(repository);
            return true;
        }

        private bool Remove(NonGitHubRepositoryModel repository)
        {
            if (repository == null)
            {
                return false;
            }

            Locals.Remove(repository);
            Items.Remove(repository);
            return true;
        }

        /// <summary>
        /// Turns private collaborator repositories that have a local copy into local-only repositories,
        /// removes remote repositories without a local copy and saves the result to the cache.
        /// </summary>
        public IObservable<Unit> SaveAndReloadLocalsOnly()
        {
            // The lock and the suppressed notifications make the conversion and the pruning one
            // batch, so observers are not signalled for each removal.
            lock (gate)
            using (Items.SuppressChangeNotifications())
            {
                ConvertPrivateCollaboratorReposWithLocalToLocalOnly();
                RemoveRemoteReposWithoutLocals();
            }

            // Saving happens after the lock is released. The converted locals are merged through
            // the deferred scheduler, so they may not be in Locals yet when this save reads it.
            return SaveToCache();
        }

        private void ConvertPrivateCollaboratorReposWithLocalToLocalOnly()
        {
            // The array snapshot is taken before Remove runs, so Repos is not modified while it is
            // being enumerated. A converted entry is skipped when Locals already holds its working
            // directory as a primary key.
            Repos.Items
                .Where(r => r.HasLocal && r.IsCollaborator && r.IsPrivate).ToArray()
                .Do(r => Remove(r))
                .Select(r => new NonGitHubRepositoryModel(AppContext)
                {
                    LocalDotGitPath = r.LocalDotGitPath,
                    LocalWorkingDirectory = r.LocalWorkingDirectory,
                    CloneUrl = r.CloneUrl,
                    Name = r.Name,
                    Owner = r.Owner,
                    IsCollaborator = r.IsCollaborator,
                    Description = r.Description,
                    IsSelected = r.IsSelected,
                    IsPinned = r.IsPinned,
                    HasDeployedGitIgnore = r.HasDeployedGitIgnore,
                })
                .Where(r => !Locals.PrimaryIndex.ContainsKey(r.LocalWorkingDirectory))
                .ToArray()
                .ForEach(Merge);
        }

        private void RemoveRemoteReposWithoutLocals()
        {
            // The snapshot again allows removal from Repos during iteration.
            Repos.Items
                .Where(r => !r.HasLocal).ToArray()
                .ForEach(r => Remove(r));
        }

        public virtual IObservable<Unit> SaveToCache()
        {
            // Remote repositories go to the current host's user-account cache, and local-only ones
            // go to the shared local-machine cache.
            var repoSave = Repos.SaveToCache(AppContext.CurrentHost.Cache.UserAccount);
            var localSave = Locals.SaveToCache(SharedCache.LocalMachine);

            return Observable.Merge(repoSave, localSave).PublishAsync();
        }

        public void VoteForCachePersist()
        {
            manualCacheSave.OnNext(null);
        }

        private static IEnumerable<IRepositoryModel> Concat(IndexedCollection<GitHubRepositoryModel, int, string> repos, IndexedCollection<NonGitHubRepositoryModel, string, string> locals)
        {
            // Null collections are treated as empty, so the private constructor can pass cache
            // misses straight through.
            var remote = repos != null ? repos.Items : Enumerable.Empty<IRepositoryModel>();
            var local = locals != null ? locals.Items : Enumerable.Empty<IRepositoryModel>();
            return remote.Concat(local);
        }

        private static void DoDeferredAction(Action action, Action completed)
        {
            // The action and then the callback run on the deferred scheduler; if the action
            // throws, completed is not called.
            Scheduler.Schedule(RxApp.DeferredScheduler, () =>
            {
                action.Invoke();

                if (completed != null)
                {
                    completed.Invoke();
                }
            });
        }

        private bool ContainsMatchingRemoteRepository(NonGitHubRepositoryModel localRepositoryModel)
        {
            // An empty Index2 means there is no secondary key, so the lookup is skipped.
            return localRepositoryModel.Index2.IsNotNullOrEmpty() && Repos.SecondaryIndex.ContainsKey(localRepositoryModel.Index2);
        }

        private bool ContainsMatchingLocalRepository(NonGitHubRepositoryModel localRepositoryModel)
        {
            return Locals.PrimaryIndex.ContainsKey(localRepositoryModel.Index);
        }
 
        private void InternalMerge(NonGitHubRepositoryModel localRepositoryModel)
        {
            Ensure.ArgumentNotNull(localRepositoryModel, "repo");
            Ensure.ArgumentNotNullOrEmptyString(localRepositoryModel.Name, "repo.Name");
            
            lock (gate)
            {
                // There are three cases. If a remote repository shares the secondary key, the
                // local entry is folded into it and dropped from Locals. If a local entry with the
                // same primary key exists, it absorbs the new one. Otherwise the new entry is
                // added, after evicting any local entry that holds the same secondary key.
                if (ContainsMatchingRemoteRepository(localRepositoryModel))
                {
                    var remoteRepositoryModel = Repos.SecondaryIndex[localRepositoryModel.Index2];
                    remoteRepositoryModel.Merge(localRepositoryModel);
                    Locals.Remove(localRepositoryModel);
                }
                else if (ContainsMatchingLocalRepository(localRepositoryModel))
                {
                    var existingLocalRepository = Locals.PrimaryIndex[localRepositoryModel.Index];
                    // The entry is removed before Merge and added back after it, so that it is
                    // re-indexed under the merged values.
                    Locals.Remove(existingLocalRepository);
                    existingLocalRepository.Merge(localRepositoryModel);
                    Locals.Add(existingLocalRepository);
                }
                else
                {
                    if (localRepositoryModel.Index2.IsNotNullOrEmpty() && Locals.SecondaryIndex.TryGetValue(localRepositoryModel.Index2, out var existingLocalRepository))
                    {
                        Items.Remove(existingLocalRepository);
                        Locals.Remove(existingLocalRepository);
                    }
                    Locals.Add(localRepositoryModel);
                    Items.Add(localRepositoryModel);
                }

                // Items is reset because the first two cases change objects in place without an
                // add or remove event.
                Items.Reset();
            }
        }
        
        private void InternalMerge(GitHubRepository apiRepo)
        {
            Ensure.ArgumentNotNull(apiRepo, "apiRepo");

            // Id is the primary key of Repos, so ids of zero or below are rejected.
            if (apiRepo.Id <= 0)
            {
                throw new ArgumentException("Id on the repository must be greater than 0", "apiRepo");
            }
            Ensure.ArgumentNotNull(apiRepo.Owner, "repo.Owner");
            Ensure.ArgumentNotNullOrEmptyString(apiRepo.Name, "repo.Name");
            Ensure.ArgumentNotNullOrEmptyString(apiRepo.Owner.Login, "repo.Owner.Login");

            lock (gate)
            {
                if (Repos.PrimaryIndex.TryGetValue(apiRepo.Id, out var repositoryModel))
                {
                    // The entry is taken out before Merge so that re-adding indexes it under a
                    // possibly changed Index2. Items is left alone because it still holds the same
                    // object.
                    Repos.Remove(repositoryModel);
                    repositoryModel.Merge(apiRepo);

                    // Another repository already holding the new secondary key is dropped from
                    // Repos, so the Add below cannot collide on that key.
                    if (Repos.SecondaryIndex.TryGetValue(repositoryModel.Index2, out var conflict))
                    {
                        Repos.Remove(conflict);
                    }

                    // A failed Add is logged, not rethrown, and the model then stays out of Repos.
                    try
                    {
                        Repos.Add(repositoryModel);
                    }
                    catch (Exception e)
                    {
                        var message = string.Format(CultureInfo.InvariantCulture, "Could not add the GitHubRepository '{0}' to the Repos collection. Does it exist in the Primary Index? {1}, Secondary? {2} ApiRepo ID: '{3}', ApiRepo Name: '{4}'",
                            repositoryModel.Id,
                            Repos.PrimaryIndex.ContainsKey(repositoryModel.Index),
                            Repos.SecondaryIndex.ContainsKey(repositoryModel.Index2),
                            apiRepo.Id, apiRepo.Name);
                        log.ErrorException(message, e);
                    }
                }
                else
                {
                    // Id and CloneUrl are set before Merge; the rest comes from apiRepo.
                    repositoryModel = new GitHubRepositoryModel(AppContext)
                    {
                        Id = apiRepo.Id,
                        CloneUrl = apiRepo.CloneUrl,
                    };
                    repositoryModel.Merge(apiRepo);

                    GitHubRepositoryModel conflict;
                    if (Repos.SecondaryIndex.TryGetValue(repositoryModel.Index2, out conflict))
                    {
                        // This private Remove drops the conflicting entry from both Repos and
                        // Items.
                        Remove(conflict);
                    }

                    try
                    {
                        Repos.Add(repositoryModel);
                        Items.Add(repositoryModel);
                    }
                    catch (Exception e)
                    {
                        var message = string.Format(CultureInfo.InvariantCulture, "Could not add the GitHubRepository '{0}' to the Repos collection. Does it exist in the Primary Index? {1}, Secondary? {2} ApiRepo ID: '{3}', ApiRepo Name: '{4}'",
                            repositoryModel.Id,
                            Repos.PrimaryIndex.ContainsKey(repositoryModel.Index),
                            Repos.SecondaryIndex.ContainsKey(repositoryModel.Index2),
                            apiRepo.Id, apiRepo.Name);
                        log.ErrorException(message, e);
                    }
                }

                NonGitHubRepositoryModel localRepo;
                // A local-only entry whose secondary key equals this repository's NameWithOwner is
                // folded in and removed from Locals and Items, so the repository is not listed
                // twice.
                if (Locals.SecondaryIndex.TryGetValue(repositoryModel.NameWithOwner, out localRepo))
                {
                    repositoryModel.Merge(localRepo);
                    Remove(localRepo);
                }

                Items.Reset();
            }
        }
    }
}
