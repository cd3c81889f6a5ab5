using System;
using Octokit;

namespace GitHub.Api
{
    /// <summary>
    /// A repository on a host, as its API returns it, or one to be created there.
    /// </summary>
    public class GitHubRepository : Repository
    {
        public GitHubRepository()
        {
        }

        public GitHubRepository(string name, string description, bool isPrivate, bool hasIssues, bool hasWiki, bool hasDownloads)
        {
            Name = name;
            Description = description;
            Private = isPrivate;
            HasIssues = hasIssues;
            HasWiki = hasWiki;
            HasDownloads = hasDownloads;
        }

        /// <summary>
        /// The API address of the host it came from (set by ApiClient); tracked repositories carry the same.
        /// </summary>
        public Uri HostUri { get; set; }
    }
}
