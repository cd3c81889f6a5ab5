/*
 * Builds the shared list of repository hosts from three sources: a local host, the default GitHub
 * host, and every API URI saved earlier in the shared user-account cache. After the initial hosts
 * are added, it watches for hosts being added or removed. When that happens it writes the URIs of
 * user-added hosts back to the cache, throttled. The constructor also refreshes user settings and
 * turns on auto-save once the refresh succeeds. Disposing disposes each host's cache.
 */
using Akavache;
using GitHub.Api;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.ViewModels;
using NLog;
using ReactiveUI;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Linq;

namespace GitHub.Models
{
    /// <summary>
    /// An observable collection/repository of IRepositoryHosts.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IRepositoryHostCollection))]
    public class RepositoryHostCollection : ReactiveCollection<IRepositoryHost>, IRepositoryHostCollection
    {
        /// <summary>
        /// Key for the array of extra host API URIs in the user-account cache; the constructor
        /// reads it on startup and rewrites it on every throttled change.
        /// </summary>
        public const string RepositoryHostUrisCacheKey = "repository-host-uris";
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// MEF builds this, and the Shared creation policy means one instance is exported per
        /// container.
        /// </summary>
        [ImportingConstructor]
        public RepositoryHostCollection(
            IAppContext appContext,
            IAvatarProvider avatarProvider,
            IGitHubClientFactory gitHubClientFactory,
            IHostCacheFactory hostCacheFactory,
            ILoginCache loginCache,
            ISharedCache sharedCache,
            IUserSettings settings)
        {
            Ensure.ArgumentNotNull(appContext, "appContext");
            Ensure.ArgumentNotNull(avatarProvider, "avatarProvider");
            Ensure.ArgumentNotNull(gitHubClientFactory, "gitHubClientFactory");
            Ensure.ArgumentNotNull(hostCacheFactory, "hostCacheFactory");
            Ensure.ArgumentNotNull(loginCache, "loginCache");
            Ensure.ArgumentNotNull(sharedCache, "sharedCache");
            Ensure.ArgumentNotNull(settings, "settings");

            // Auto-save is set up only when the refresh yields a value; if the refresh fails, the
            // error is logged and auto-save is left off.
            settings.Refresh().Subscribe(
                _ => 
                {
                    settings.SetUpAutoSave();
                },
                ex => 
                {
                    log.WarnException("Failed to refresh user settings.", ex);
                });

            // Add local repo host without bothering to cache it.
            Add(new LocalRepositoriesHost());

            // Add the default GitHub API host, unconditionally.
            Add(new RepositoryHost(
                GitHubClient.GitHubDotComApiBaseUri,
                appContext,
                avatarProvider,
                gitHubClientFactory,
                hostCacheFactory,
                loginCache));

            // Add the previously saved API endpoints from local cache.
            var knownRepositoryHostUris = sharedCache.UserAccount.GetObjectAsync<Uri[]>(RepositoryHostUrisCacheKey)
                .Catch<Uri[], Exception>(ex => 
                {
                    // A missing key means nothing has been saved under it, so it is logged at Info
                    // level; any other failure is logged as a warning.
                    if (ex is System.Collections.Generic.KeyNotFoundException)
                    {
                        log.Info("Cache did not contain any repository hosts.", ex);
                    }
                    else
                    {
                        log.WarnException("Failed to get repository host URIs from cache.", ex);
                    }

                    // Either way an empty array is returned, so construction continues with only
                    // the two built-in hosts.
                    return Observable.Return(new Uri[0]);
                })
                .First();

            // First() blocks the constructor until the cache answers, so saved hosts are already
            // in the collection when construction ends; each saved URI becomes its own
            // RepositoryHost.
            knownRepositoryHostUris.ForEach(hostUri =>
            {
                Add(new RepositoryHost(
                    hostUri,
                    appContext,
                    avatarProvider,
                    gitHubClientFactory,
                    hostCacheFactory,
                    loginCache));
            });

            // Cache repo host URIs (except github.com) when collection changes.
            var repositoryHostCollectionChanged = ItemsAdded.Select(x => this).Merge(ItemsRemoved.Select(x => this));
            // The initial Adds above happen before this subscription exists, so they cause no
            // write. Later changes within three seconds of each other collapse into one write on
            // the task pool; adding three hosts in one second gives a single write about three
            // seconds after the last add.
            repositoryHostCollectionChanged.Throttle(
                    TimeSpan.FromSeconds(3),
                    RxApp.TaskpoolScheduler)
                .Subscribe(repositoryHosts =>
                {
                    // The GitHub and local hosts are excluded because the constructor always adds
                    // them itself; saving them would make them appear twice on the next load.
                    var uris = repositoryHosts
                        .Where(host => !host.IsGitHubHost() && !(host is LocalRepositoriesHost))
                        .Select(host => host.ApiBaseUri)
                        .ToArray();
                    // The whole stored array is replaced each time, so a removed host's URI
                    // disappears from the cache.
                    sharedCache.UserAccount.InsertObject(RepositoryHostUrisCacheKey, uris);
                },
                ex => log.WarnException("Failed to handle repository host added or removed.", ex));
        }

        /// <summary>
        /// The default GitHub API host.
        /// </summary>
        public IRepositoryHost GitHubHost
        {
            // Searched on every call rather than stored, so the result reflects the collection's
            // current contents.
            get { return this.OnlyOrDefault(x => x.IsGitHubHost()); }
        }

        /// <summary>
        /// The local repository host.
        /// </summary>
        public IRepositoryHost LocalRepositoriesHost
        {
            get { return this.OnlyOrDefault(x => x is LocalRepositoriesHost); }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only host caches are disposed, and hosts whose Cache is null are skipped; the hosts
            // stay in the collection.
            if(disposing)
            {
                this.Where(host => host.Cache != null)
                    .ForEach(host => host.Cache.Dispose());
            }
        }
    }
}
