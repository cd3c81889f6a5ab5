/*
 * Extension helpers that turn a repository model into web URLs for commits, issues, profiles and
 * teams, open Explorer or the browser, and build string keys for locking, caching and clone
 * folders. Most URL builders return null when the model or its WebPageUrl is missing. The label,
 * clone-URL and key builders throw through Ensure on a null model instead.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Caliburn.Micro;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.Primitives;
using GitHub.ViewModels;

namespace GitHub.Extensions
{
    public static class RepositoryModelExtensions
    {
        /// <summary>
        /// Returns null for repositories that are not hosted or have no web page; otherwise
        /// resolves "commit/{sha}" relative to WebPageUrl.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters", Justification = "The URL we generate is specifically for commits.")]
        public static Uri GetCommitUrl(this IRepositoryModel repo, ICommitIdentity commit)
        {
            if (!repo.IsHosted || repo.WebPageUrl == null)
            {
                return null;
            }
            return new Uri(repo.WebPageUrl, new Uri(string.Format(CultureInfo.InvariantCulture, "commit/{0}", commit.Sha), UriKind.Relative));
        }

        /// <summary>
        /// Does nothing without a model or a local working directory; otherwise counts the action
        /// in the usage tracker, then starts Explorer on the directory passed through
        /// DoubleQuoteSafely.
        /// </summary>
        public static void OpenInExplorer(this IRepositoryModel repo)
        {
            if (repo == null || string.IsNullOrEmpty(repo.LocalWorkingDirectory)) return;

            IoC.Get<IUsageTracker>().IncrementOpenInExplorerCount();
            Process.Start("explorer", repo.LocalWorkingDirectory.DoubleQuoteSafely());
        }

        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "Why does FxCop hate metro? The ToLowerCaseInvariant is for display.")]
        public static string GetViewOnHostLabel(this IRepositoryModel repoModel)
        {
            Ensure.ArgumentNotNull(repoModel, "repoModel");
            // Only a hosted repository with a web URL whose host is not github.com gets "GitHub
            // Enterprise"; unhosted repositories and those without a URL fall back to "GitHub".
            string hostType = repoModel.IsHosted && repoModel.WebPageUrl != null && !repoModel.WebPageUrl.HasGitHubDotComHost()
                ? "GitHub Enterprise"
                : "GitHub";
            return string.Format(CultureInfo.InvariantCulture, "View on {0}", hostType);
        }

        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
        public static bool HasEquivalentCloneUrl(this IRepositoryModel repository, UriString uriString)
        {
            Ensure.ArgumentNotNull(repository, "repository");

            // Equivalence means same host, owner and repository name; other parts of the two URLs
            // are not compared, and a null on either side is never equivalent.
            if (repository.CloneUrl == null || uriString == null) return false;
            if (!repository.CloneUrl.IsSameHost(uriString)) return false;
            if (repository.CloneUrl.Owner != uriString.Owner) return false;
            if (repository.CloneUrl.RepositoryName != uriString.RepositoryName) return false;
            return true;
        }

        public static Uri GetIssueUrlFromIssueReference(this IRepositoryModel repositoryModel, string issueReference)
        {
            if (repositoryModel == null || repositoryModel.WebPageUrl == null || issueReference == null) return null;
            // The first '#' splits the reference: "octo/app#5" gives owner "octo/app" and path
            // "/octo/app/issues/5", while "#12" has nothing before the '#', so NameWithOwner is
            // used. No '#', or nothing after it, yields null.
            int index = issueReference.IndexOf('#');
            if (index < 0) return null;
            string issueId = issueReference.Substring(index + 1);
            string owner = (index == 0)
                ? repositoryModel.NameWithOwner
                : issueReference.Substring(0, index);
            if (owner == null) return null;
            if (issueId.Length == 0) return null;
            string path = string.Format(CultureInfo.InvariantCulture, "/{0}/issues/{1}", owner, issueId);
            return repositoryModel.WebPageUrl.WithAbsolutePath(path);
        }

        public static Uri GetUserProfileUrl(this IRepositoryModel repositoryModel, string accountName)
        {
            if (repositoryModel == null || repositoryModel.WebPageUrl == null) return null;
            return repositoryModel.WebPageUrl.WithAbsolutePath(accountName);
        }

        public static Uri GetTeamUrl(this IRepositoryModel repositoryModel, string groupMention)
        {
            if (repositoryModel == null || repositoryModel.WebPageUrl == null || groupMention == null) return null;
            // The mention is split around '/' into organization and team slug for a path of the
            // form "/orgs/{org}/teams/{slug}".
            var org = groupMention.LeftBeforeLast("/");
            var teamSlug = groupMention.RightAfter("/");
            var path = string.Format(CultureInfo.InvariantCulture, "/orgs/{0}/teams/{1}", org, teamSlug);
            return repositoryModel.WebPageUrl.WithAbsolutePath(path);
        }

        public static void ViewInBrowser(this Uri uri)
        {
            if (uri == null) return;

            // Starts the absolute URI as a process, so the shell opens it with its default
            // handler.
            Process.Start(uri.AbsoluteUri);
        }

        /// <summary>
        /// CallerMemberName fills key with this method's caller, and passing it on explicitly keeps
        /// that name instead of this method's own.
        /// </summary>
        public static string GetThreadSynchronizationKey(this IRepositoryViewModel repositoryViewModel, [System.Runtime.CompilerServices.CallerMemberName] string key = null)
        {
            Ensure.ArgumentNotNull(repositoryViewModel, "repositoryViewModel");
            return GetThreadSynchronizationKey(repositoryViewModel.Model, key);
        }

        /// <summary>
        /// Gets a key that can be used to ensure method is accessed single threaded per repository.
        /// Use this for Synchronizing multithreaded methods that affect everything under {repository}/.git/
        /// or the contents of working directory. This does NOT include stashes or remote repository.
        /// </summary>
        /// <param name="key">(MethodName is usually sufficient, but for methods that call another internal method, that method's MethodName can be passed in as key)</param>
        public static string GetThreadSynchronizationKey(this IRepositoryModel repository, [System.Runtime.CompilerServices.CallerMemberName] string key = null)
        {
            Ensure.ArgumentNotNull(repository, "repository");
            // A local clone is keyed by its .git path, otherwise by NameWithOwner, then Name. For
            // "C:\r\.git" and caller "Commit" the key is "C:\r\.git:Commit"; if all are null it is
            // just ":Commit".
            string path = repository.HasLocal
                          ? repository.LocalDotGitPath
                          : repository.NameWithOwner ?? repository.Name;
            return path + ":" + key;
        }

        public static string GetCacheKeySafe(this IRepositoryModel repository)
        {
            if (repository == null) return string.Empty;
            // Unlike the synchronization key, this prefers LocalDotGitPath whether or not HasLocal
            // is set, and returns an empty string rather than throwing.
            return repository.LocalDotGitPath ?? repository.NameWithOwner ?? repository.Name ?? string.Empty;
        }

        public static string GetDefaultBaseRepositoryPath(this IRepositoryModel repository, IUserSettingsModel settings)
        {
            Ensure.ArgumentNotNull(repository, "repository");
            Ensure.ArgumentNotNull(settings, "settings");

            // Enterprise repositories get a subfolder of the base path named by the host's
            // CredentialCacheKeyHost, keeping clones from different hosts apart.
            if (repository.RepositoryHost != null && repository.RepositoryHost.IsEnterprise)
            {
                return System.IO.Path.Combine(
                    settings.GetBaseRepositoryPath(),
                    repository.RepositoryHost.Address.CredentialCacheKeyHost);
            }

            return settings.GetBaseRepositoryPath();
        }
    }
}
