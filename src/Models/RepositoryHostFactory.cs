/*
 * Builds repository hosts as one shared MEF part. The factory keeps the API client factory, the
 * login cache and the avatar provider it is given. Each Create call combines them with a host
 * cache made for the requested address into a new RepositoryHost.
 */
using System.ComponentModel.Composition;
using GitHub.Api;
using GitHub.Cache;
using GitHub.Helpers;

namespace GitHub.Models
{
    [Export(typeof(IRepositoryHostFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RepositoryHostFactory : IRepositoryHostFactory
    {
        readonly IApiClientFactory apiClientFactory;
        readonly IHostCacheFactory hostCacheFactory;
        readonly ILoginCache loginCache;
        readonly IAvatarProvider avatarProvider;

        [ImportingConstructor]
        public RepositoryHostFactory(
            IApiClientFactory apiClientFactory,
            IHostCacheFactory hostCacheFactory,
            ILoginCache loginCache,
            IAvatarProvider avatarProvider)
        {
            Ensure.ArgumentNotNull(apiClientFactory, nameof(apiClientFactory));
            Ensure.ArgumentNotNull(hostCacheFactory, nameof(hostCacheFactory));
            Ensure.ArgumentNotNull(loginCache, nameof(loginCache));

            this.apiClientFactory = apiClientFactory;
            this.hostCacheFactory = hostCacheFactory;
            this.loginCache = loginCache;
            this.avatarProvider = avatarProvider;
        }

        public IRepositoryHost Create(HostAddress hostAddress)
        {
            // Each call makes a new host and a new host cache, and nothing is kept here. Two calls
            // for the same address therefore give two separate hosts with separate caches.
            return new RepositoryHost(hostAddress, apiClientFactory, hostCacheFactory.Create(hostAddress), loginCache, avatarProvider);
        }
    }
}
