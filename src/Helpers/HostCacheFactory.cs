/*
 * Each Create builds a new HostCache named after the host of the API address and records it. Two
 * calls for the same host give two instances over the same folders, and both are tracked.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace GitHub.Helpers
{
    /// <summary>
    /// Opens each host's caches; disposing the factory disposes every cache it opened.
    /// </summary>
    [Export(typeof(IHostCacheFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class HostCacheFactory : IHostCacheFactory
    {
        readonly IBlobCacheFactory blobCacheFactory;
        readonly List<IHostCache> hostCaches = new List<IHostCache>();

        [ImportingConstructor]
        public HostCacheFactory(IBlobCacheFactory blobCacheFactory)
        {
            Ensure.ArgumentNotNull(blobCacheFactory, nameof(blobCacheFactory));

            this.blobCacheFactory = blobCacheFactory;
        }

        public IHostCache Create(HostAddress hostAddress)
        {
            Ensure.ArgumentNotNull(hostAddress, nameof(hostAddress));

            var hostCache = new HostCache(blobCacheFactory, hostAddress.ApiUri.Host);
            lock (hostCaches)
                hostCaches.Add(hostCache);
            return hostCache;
        }

        public void Dispose()
        {
            IHostCache[] toDispose;
            lock (hostCaches)
            {
                // The list is copied and cleared under the lock, and the caches are disposed
                // outside it. Slow disposal then doesn't block Create, and a second Dispose finds
                // nothing left to release.
                toDispose = hostCaches.ToArray();
                hostCaches.Clear();
            }

            foreach (var hostCache in toDispose)
                hostCache.Dispose();
        }
    }
}
