using System.ComponentModel.Composition;
using ReactiveUI;
using System.Reactive.Linq;
using GitHub.Primitives;
using GitHub.Extensions;
using GitHub.Helpers;

namespace GitHub.Models
{
    /// <summary>
    /// Extension methods for RepositoryHosts objects.
    /// </summary>
    public static class RepositoryHostCollectionExtensions
    {
        /// <summary>
        /// Finds the <see cref="IRepositoryHost"/> which should handle a given URL.
        /// </summary>
        /// <param name="repositoryHosts">The <see cref="IRepositoryHosts"/> collection.</param>
        /// <param name="url">The URL to find the <see cref="IRepositoryHost"/> for.</param>
        /// <returns>The matching host, or null if no host handles the URL.</returns>
        public static IRepositoryHost GetHostForUrl(
            this IRepositoryHosts repositoryHosts,
            UriString url)
        {
            Ensure.ArgumentNotNull(repositoryHosts, "hosts");
            Ensure.ArgumentNotNull(url, nameof(url));

            // The public host is checked before the enterprise host, so a URL that both accept
            // goes to the public host.
            if (repositoryHosts.GitHubHost.IsHostFor(url)) return repositoryHosts.GitHubHost;
            if (repositoryHosts.EnterpriseHost.IsHostFor(url)) return repositoryHosts.EnterpriseHost;

            return null;
        }
    }

    /// <summary>
    /// Extension methods for IRepositoryHost objects.
    /// </summary>
    public static class RepositoryHostExtensions
    {
        /// <summary>
        /// Gets a value indicating whether <paramref name="uri"/> is a host-specific URI for <paramref name="host"/>.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="uri">The URI.</param>
        /// <returns>True if the URI is a public URI for the host.</returns>
        public static bool IsHostFor(this IRepositoryHost host, UriString uri)
        {
            Ensure.ArgumentNotNull(host, nameof(host));
            Ensure.ArgumentNotNull(uri, nameof(uri));

            // calling .Equals doesn't work here :-\
            return
                (host.Address == HostAddress.GitHubDotComHostAddress &&
                 uri.IsSameHost(HostAddress.GitHubDotComHostAddress.WebUri)) ||
                 uri.IsSameHost(host.Address.ApiUri);
        }
    }
}
