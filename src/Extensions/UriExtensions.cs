using System;

namespace GitHub.Extensions
{
    public static class UriExtensions
    {
        /// <summary>
        /// Host names are compared case-insensitively; the port is not part of the host.
        /// </summary>
        public static bool IsSameHost(this Uri uri, Uri other)
        {
            return other != null && string.Equals(uri.Host, other.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when the address is on the public service's web host (the one
        /// HostAddress.GitHubDotComHostAddress names).
        /// </summary>
        public static bool HasGitHubDotComHost(this Uri uri)
        {
            return uri.IsSameHost(HostAddress.GitHubDotComHostAddress.WebUri);
        }

        /// <summary>
        /// The same scheme, host and port with the path replaced; "octocat" and "/octocat" both
        /// give https://host/octocat.
        /// </summary>
        public static Uri WithAbsolutePath(this Uri uri, string absolutePath)
        {
            return new Uri(new Uri(uri.GetLeftPart(UriPartial.Authority) + "/"), absolutePath.TrimStart('/'));
        }
    }
}
