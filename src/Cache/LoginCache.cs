/*
 * Reads, saves and erases a host's login in the shared encrypted cache under the host's
 * CredentialCacheKeyHost. Hosts with equal keys therefore share one entry. GetLoginAsync turns a
 * missing entry into null, and Flush passes straight through to the secure cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Reactive;
using System.Reactive.Linq;
using Akavache;
using GitHub.Helpers;

namespace GitHub.Cache
{
    /// <summary>
    /// Keeps one login per host in the shared secure (encrypted) cache, keyed by the host's
    /// credential cache key.
    /// </summary>
    [Export(typeof(ILoginCache))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LoginCache : ILoginCache
    {
        readonly ISharedCache sharedCache;

        [ImportingConstructor]
        public LoginCache(ISharedCache sharedCache)
        {
            Ensure.ArgumentNotNull(sharedCache, nameof(sharedCache));

            this.sharedCache = sharedCache;
        }

        /// <summary>
        /// Gives null when no login is stored for the host.
        /// </summary>
        public IObservable<LoginInfo> GetLoginAsync(HostAddress hostAddress)
        {
            Ensure.ArgumentNotNull(hostAddress, nameof(hostAddress));

            // Only KeyNotFoundException becomes null; every other failure from the secure cache
            // still reaches the subscriber.
            return sharedCache.Secure.GetLoginAsync(hostAddress.CredentialCacheKeyHost)
                .Catch<LoginInfo, KeyNotFoundException>(_ => Observable.Return<LoginInfo>(null));
        }

        public IObservable<Unit> SaveLogin(string user, string password, HostAddress hostAddress)
        {
            Ensure.ArgumentNotNull(hostAddress, nameof(hostAddress));

            // Stored under the same key that GetLoginAsync and EraseLogin use, so a later read for
            // this host finds it.
            return sharedCache.Secure.SaveLogin(user, password, hostAddress.CredentialCacheKeyHost);
        }

        public IObservable<Unit> EraseLogin(HostAddress hostAddress)
        {
            Ensure.ArgumentNotNull(hostAddress, nameof(hostAddress));

            return sharedCache.Secure.EraseLogin(hostAddress.CredentialCacheKeyHost);
        }

        public IObservable<Unit> Flush()
        {
            return sharedCache.Secure.Flush();
        }
    }
}
