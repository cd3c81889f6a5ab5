using System;

namespace GitHub
{
    /// <summary>
    /// The addresses of one hosting server: its web site (which is also the host of its git
    /// remotes), its API and the host name its credentials are cached under. The public service
    /// has its API on a host of its own (api.github.com); an enterprise server, or any other
    /// server, serves its API under /api/v3/ of the web address.
    /// </summary>
    public class HostAddress
    {
        /// <summary>
        /// Environment variable that points the public service's web address elsewhere (for
        /// example at a stand-in server, http://127.0.0.1:port/). Unset, it is https://github.com/.
        /// </summary>
        public const string PublicServiceUrlSetting = "GITHUB_HOST_URL";

        const string dotComHost = "github.com";
        const string dotComApiHost = "api.github.com";

        static readonly HostAddress gitHubDotComHostAddress = new HostAddress(ReadPublicServiceWebUri());

        HostAddress(Uri webUri)
        {
            WebUri = new Uri(webUri.GetLeftPart(UriPartial.Authority) + "/");
            ApiUri = string.Equals(WebUri.Host, dotComHost, StringComparison.OrdinalIgnoreCase)
                ? new Uri(Uri.UriSchemeHttps + "://" + dotComApiHost + "/")
                : new Uri(WebUri, "api/v3/");
            CredentialCacheKeyHost = WebUri.Authority;
        }

        public static HostAddress GitHubDotComHostAddress
        {
            get { return gitHubDotComHostAddress; }
        }

        public Uri WebUri { get; private set; }
        public Uri ApiUri { get; private set; }
        public string CredentialCacheKeyHost { get; private set; }

        /// <summary>
        /// Takes a web or API address of a server. The public service's own address gives
        /// <see cref="GitHubDotComHostAddress"/> itself, so callers may compare with ==.
        /// </summary>
        public static HostAddress Create(Uri hostUri)
        {
            Ensure.ArgumentNotNull(hostUri, nameof(hostUri));

            var webUri = string.Equals(hostUri.Host, dotComApiHost, StringComparison.OrdinalIgnoreCase)
                ? new Uri(Uri.UriSchemeHttps + "://" + dotComHost + "/")
                : hostUri;
            var address = new HostAddress(webUri);
            return address.WebUri == gitHubDotComHostAddress.WebUri ? gitHubDotComHostAddress : address;
        }

        /// <summary>
        /// Takes a host as git's credential helper names it ("host" or "host:port"). Throws
        /// InvalidOperationException when it is no host name.
        /// </summary>
        public static HostAddress Create(string hostKey)
        {
            Ensure.ArgumentNotNullOrEmptyString(hostKey, nameof(hostKey));

            if (string.Equals(hostKey, gitHubDotComHostAddress.CredentialCacheKeyHost, StringComparison.OrdinalIgnoreCase))
                return gitHubDotComHostAddress;

            Uri uri;
            if (!Uri.TryCreate(Uri.UriSchemeHttps + "://" + hostKey, UriKind.Absolute, out uri) || uri.PathAndQuery != "/")
                throw new InvalidOperationException("Not a host name: '" + hostKey + "'");

            return Create(uri);
        }

        static Uri ReadPublicServiceWebUri()
        {
            var setting = Environment.GetEnvironmentVariable(PublicServiceUrlSetting);
            return string.IsNullOrEmpty(setting)
                ? new Uri(Uri.UriSchemeHttps + "://" + dotComHost + "/")
                : new Uri(setting);
        }
    }
}
