/*
 * Hands out one avatar provider per host web address and reuses it for later lookups. The public
 * service's provider is injected and stored at construction. Any other host gets a new
 * AvatarProvider on the shared image cache the first time it is asked for. Both public overloads
 * turn their input into a HostAddress and meet in the private lookup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using GitHub.Cache;
using GitHub.Models;

namespace GitHub.Helpers
{
    /// <summary>
    /// One avatar provider per host, made on first use; a repository without a host gets the
    /// public service's.
    /// </summary>
    [Export(typeof(IHostAvatarProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HostAvatarProvider : IHostAvatarProvider
    {
        readonly IImageCache imageCache;
        /// <summary>
        /// Keyed by host web address and guarded by locking on the dictionary itself. Entries are
        /// only ever added, never removed.
        /// </summary>
        readonly Dictionary<Uri, IAvatarProvider> providers = new Dictionary<Uri, IAvatarProvider>();

        [ImportingConstructor]
        public HostAvatarProvider(IImageCache imageCache, IAvatarProvider gitHubAvatarProvider)
        {
            Ensure.ArgumentNotNull(imageCache, nameof(imageCache));
            Ensure.ArgumentNotNull(gitHubAvatarProvider, nameof(gitHubAvatarProvider));

            this.imageCache = imageCache;
            providers.Add(HostAddress.GitHubDotComHostAddress.WebUri, gitHubAvatarProvider);
        }

        public IAvatarProvider Get(string gitHubBaseUrl)
        {
            Ensure.ArgumentNotNullOrEmptyString(gitHubBaseUrl, nameof(gitHubBaseUrl));

            return Get(HostAddress.Create(new Uri(gitHubBaseUrl)));
        }

        public IAvatarProvider Get(IRepositoryModel repository)
        {
            Ensure.ArgumentNotNull(repository, nameof(repository));

            return Get(repository.HostAddress ?? HostAddress.GitHubDotComHostAddress);
        }

        IAvatarProvider Get(HostAddress hostAddress)
        {
            // The lookup and the add happen under one lock. Otherwise two threads asking for the
            // same new host could both miss, and the second Add would throw on the duplicate key.
            lock (providers)
            {
                IAvatarProvider provider;
                if (!providers.TryGetValue(hostAddress.WebUri, out provider))
                {
                    provider = new AvatarProvider(imageCache, hostAddress);
                    providers.Add(hostAddress.WebUri, provider);
                }
                return provider;
            }
        }
    }
}
