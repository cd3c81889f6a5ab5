using System;
using System.Collections.Generic;
using GitHub.Primitives;
using LibGit2Sharp;

namespace GitHub.Extensions
{
    /// <summary>
    /// The rest of the extension methods for LibGit2Sharp's classes: configuration reads with a
    /// default, the remotes, the tip check and the index-error check.
    /// </summary>
    public static partial class LibGit2Extensions
    {
        public static T GetWithDefault<T>(this Configuration config, string key, T defaultValue)
        {
            return config.GetValueOrDefault(key, defaultValue);
        }

        public static void FixUpBadProxyConfig(this IRepository repository, ConfigurationLevel configurationLevel)
        {
            var proxy = repository.Config.Get<string>("http.proxy", configurationLevel);
            if (proxy != null && string.IsNullOrEmpty(proxy.Value))
            {
                log.Warn("The config value 'http.proxy' is empty. Removing it from: '{0}'", configurationLevel);
                repository.Config.Unset("http.proxy", configurationLevel);
            }
        }

        /// <summary>
        /// The remotes by name with their URLs; a remote whose URL can't be read is left out, and a
        /// repository whose remotes can't be read has none.
        /// </summary>
        public static IDictionary<string, UriString> GetRemotesSafe(this IRepository repository)
        {
            var remotes = new Dictionary<string, UriString>(StringComparer.Ordinal);
            try
            {
                foreach (var remote in repository.Network.Remotes)
                {
                    using (remote)
                    {
                        if (!string.IsNullOrEmpty(remote.Url))
                        {
                            remotes[remote.Name] = new UriString(remote.Url);
                        }
                    }
                }
            }
            catch (LibGit2SharpException ex)
            {
                log.Warn("Could not read the remotes of '" + repository.Info.Path + "'", ex);
            }
            return remotes;
        }

        public static string GetRemoteOriginUrl(this IRepository repository)
        {
            return repository.Config.GetValueOrDefault<string>("remote.origin.url");
        }

        public static bool IsTip(this IRepository repository, string sha)
        {
            var tip = repository.Head.Tip;
            return tip != null && string.Equals(tip.Sha, sha, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsGitIndexError(this LibGit2SharpException exception)
        {
            return exception.IsGitErrorCategory(GitErrorCategory.Index);
        }
    }

    /// <summary>
    /// libgit2's error categories (git_error_t), as LibGit2SharpException.Data["libgit2.category"]
    /// carries them.
    /// </summary>
    public enum GitErrorCategory
    {
        Index = 10
    }
}
