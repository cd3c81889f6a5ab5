/*
 * Copies the old shared Akavache cache directories into the github.com host-specific directories
 * once per machine, then stamps the github.com API address onto the cached repositories. Migrate
 * first reads a flag from the shared local machine cache and returns if it is set. Otherwise it
 * copies the local machine and user account directories, writes the flag whatever the outcome, and
 * updates the host cache's repository list only if copying succeeded. Copy failures are logged,
 * rethrown and then shown to the user as a cache migration error.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using Akavache;
using GitHub.Api;
using GitHub.Extensions;
using GitHub.IO;
using GitHub.Models;
using NLog;

namespace GitHub.Helpers
{
    [Export(typeof(ISharedCacheMigrator))]
    public class SharedCacheMigrator : ISharedCacheMigrator
    {
        /// <summary>
        /// Key of the flag, stored in the shared local machine cache, that marks migration as done.
        /// </summary>
        const string cacheKey = "CacheMigrated";
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        [ImportingConstructor]
        public SharedCacheMigrator(IHostCacheFactory hostCacheFactory, IOperatingSystem operatingSystem, ISharedCache sharedCache)
        {
            Ensure.ArgumentNotNull(hostCacheFactory, "hostCacheFactory");
            Ensure.ArgumentNotNull(operatingSystem, "operatingSystem");
            Ensure.ArgumentNotNull(sharedCache, "sharedCache");

            this.HostCacheFactory = hostCacheFactory;
            this.OperatingSystem = operatingSystem;
            this.SharedCache = sharedCache;
        }

        protected IHostCacheFactory HostCacheFactory { get; private set; }

        protected IOperatingSystem OperatingSystem { get; private set; }

        protected ISharedCache SharedCache { get; private set; }

        public void Migrate()
        {
            // A missing or unreadable flag counts as false. FirstOrDefault blocks until the cache
            // answers, so Migrate runs synchronously on the calling thread.
            var cacheMigrated = SharedCache.LocalMachine.GetObjectAsync<bool>(cacheKey, false)
                .Catch(Observable.Return(false))
                .FirstOrDefault();

            if (cacheMigrated)
            {
                return;
            }

            log.Info("Migrating shared cache to the github.com host-specific cache.");

            try
            {
                MigrateCaches();
            }
            catch (Exception exception)
            {
                // Returning here skips the host-URI step, yet the finally block still sets the
                // flag, so migration is not attempted again.
                StandardUserErrors.ShowUserErrorMessage(exception, ErrorType.CacheMigrationFailed);
                return;
            }
            finally
            {
                // Set a flag to indicate the cache has already been migrated. This is to prevent the dodgy
                // cache from being migrated in the event something goes wrong.
                // If we crash between migrating the caches and setting `cacheMigrated` to `true`, then the
                // repositories data in the host-specific cache will be overwritten with an empty array upon
                // launch.
                SharedCache.LocalMachine.InsertObject(cacheKey, true);
            }

            log.Info("Adding host URI to cached repos.");

            // The github.com host cache is disposed when this block ends. If the repository update
            // still throws after Retry, all of its entries are invalidated and the error is shown.
            using (var hostCache = HostCacheFactory.Create(HostAddress.GitHubDotComHostAddress))
            {
                try
                {
                    Action action = () => AddHostUriToCachedGitHubRepos(hostCache);
                    action.Retry(2);
                }
                catch (Exception exception)
                {
                    hostCache.InvalidateAll();
                    StandardUserErrors.ShowUserErrorMessage(exception, ErrorType.CacheMigrationFailed);
                }
            }
        }

        /// <summary>
        /// Reads the cached repository array, sets each model's HostUri to the github.com API base
        /// URI, and writes the array back under the same type-name key. A failed read yields an
        /// empty array, which is then written over whatever was stored.
        /// </summary>
        static void AddHostUriToCachedGitHubRepos(IHostCache hostCache)
        {
            var repositories = hostCache.UserAccount
                .GetObjectAsync<GitHubRepositoryModel[]>(typeof(GitHubRepositoryModel[]).FullName)
                .Catch(Observable.Return(new GitHubRepositoryModel[0]))
                .Do(repos => repos.ForEach(repo => repo.HostUri = GitHubClient.GitHubDotComApiBaseUri))
                .First();

            hostCache.UserAccount.InsertObject(typeof(GitHubRepositoryModel[]).FullName, repositories);
        }

        /// <summary>
        /// Both caches go to paths built from the host name of the github.com API base URI. An
        /// exception in the first copy skips the second.
        /// </summary>
        void MigrateCaches()
        {
            var host = GitHubClient.GitHubDotComApiBaseUri.Host;

            var sharedLocalMachineCachePath = PersistentBlobCache.GetLocalMachineCachePath();
            var hostLocalMachineCachePath = HostCache.GetLocalMachineCachePath(host);
            MigrateCache(sharedLocalMachineCachePath, hostLocalMachineCachePath);

            var sharedUserAccountCachePath = PersistentBlobCache.GetUserAccountCachePath();
            var hostUserAccountCachePath = HostCache.GetUserAccountCachePath(host);
            MigrateCache(sharedUserAccountCachePath, hostUserAccountCachePath);
        }

        /// <summary>
        /// Copies only when the shared directory exists and the host directory is missing or empty.
        /// Otherwise it logs and returns without error.
        /// </summary>
        void MigrateCache(string sharedCachePath, string hostCachePath)
        {
            log.Info(CultureInfo.InvariantCulture, "Migrating shared cache '{0}' to host-specific cache '{1}'.", sharedCachePath, hostCachePath);

            var sharedCache = OperatingSystem.GetDirectory(sharedCachePath);
            var hostedCache = OperatingSystem.GetDirectory(hostCachePath);

            if (!sharedCache.Exists)
            {
                log.Info(CultureInfo.InvariantCulture, "Shared cache '{0}' doesn't exist.", sharedCachePath);
                return;
            }

            // Don't do anything if the the hosted local machine cache path already exists. This can happen
            // when the user logs into GitHub.com after logging into a GitHub Enterprise instance.
            if (hostedCache.Exists && !hostedCache.IsEmpty)
            {
                log.Info(CultureInfo.InvariantCulture, "Host-specific cache '{0}' already exists and isn't empty.", hostCachePath);
                return;
            }

            try
            {
                Action action = () => sharedCache.CopyTo(hostedCache);
                // Retry is called with a count of 10; any exception that escapes is logged and
                // rethrown to Migrate, which reports it to the user.
                action.Retry(10);
            }
            catch (Exception exception)
            {
                log.ErrorException(string.Format(CultureInfo.CurrentUICulture, "Failed to migrate shared cache '{0}' to host-specific cache '{1}'.", sharedCachePath, hostCachePath), exception);
                throw;
            }
        }
    }
}
