using System;

namespace GitHub.Api
{
    public static class GitHubClient
    {
        /// <summary>
        /// The public service's API address; it follows the GITHUB_HOST_URL setting (see HostAddress).
        /// </summary>
        public static Uri GitHubDotComApiBaseUri
        {
            get { return HostAddress.GitHubDotComHostAddress.ApiUri; }
        }
    }
}
