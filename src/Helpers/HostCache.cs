using System;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using Akavache;

namespace GitHub.Helpers
{
    /// <summary>
    /// A host's user-account and local-machine caches, in folders of their own named after the host
    /// (the host of its API address).
    /// </summary>
    public sealed class HostCache : IHostCache
    {
        public HostCache(IBlobCacheFactory blobCacheFactory, string host)
        {
            Ensure.ArgumentNotNull(blobCacheFactory, nameof(blobCacheFactory));
            Ensure.ArgumentNotNullOrEmptyString(host, nameof(host));

            Host = host;
            UserAccount = blobCacheFactory.CreateBlobCache(
                Path.Combine(GetUserAccountCachePath(host), PersistentBlobCache.UserAccountFileName));
            LocalMachine = blobCacheFactory.CreateBlobCache(
                Path.Combine(GetLocalMachineCachePath(host), PersistentBlobCache.LocalMachineFileName));
        }

        public string Host { get; private set; }
        public IBlobCache UserAccount { get; private set; }
        public IBlobCache LocalMachine { get; private set; }

        public static string GetLocalMachineCachePath(string host)
        {
            return Path.Combine(PersistentBlobCache.ApplicationDataPath, "Hosts", host, "LocalMachine");
        }

        public static string GetUserAccountCachePath(string host)
        {
            return Path.Combine(PersistentBlobCache.ApplicationDataPath, "Hosts", host, "UserAccount");
        }

        public void Dispose()
        {
            UserAccount.Dispose();
            LocalMachine.Dispose();
        }
    }

    public static class HostCacheExtensions
    {
        /// <summary>
        /// Empties both of the host's caches; the result completes when both are empty.
        /// </summary>
        public static IObservable<Unit> InvalidateAll(this IHostCache hostCache)
        {
            return Observable.Merge(hostCache.UserAccount.InvalidateAll(), hostCache.LocalMachine.InvalidateAll())
                .TakeLast(1);
        }
    }
}
