using System;
using System.Diagnostics.CodeAnalysis;
using GitHub.Helpers;
using LibGit2Sharp;
using NLog;
using System.Linq;

namespace GitHub.Extensions
{
	/// <summary>
	/// Contains extension methods for classes defined in libgit2sharp
	/// </summary>
	public static partial class LibGit2Extensions
	{
		static readonly Logger log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Extension method for the WorkingTreeChanges status enum
		/// </summary>
		public static string ToChangeType(this FileStatus status)
		{
			var ret = String.Empty;

			// Untracked is checked first, so a status carrying both flags reports "new"; any other
			// status gives an empty string.
			if (status.HasFlag(FileStatus.NewInWorkdir)) {
				ret = "new";
			} else if(status.HasFlag(FileStatus.DeletedFromWorkdir)) {
				ret = "deleted";
			}

			return ret;
		}

		/// <summary>
		/// We can get a null'ified branch back if the branch hasn't shown up yet. This is the case
		/// when we have just created our repository and it is empty
		/// </summary>
		/// <param name="repository"></param>
		/// <param name="branchName"></param>
		public static Branch GetBranchSafe(this IRepository repository, string branchName)
		{
			Ensure.ArgumentNotNull(repository, "repository");
			Ensure.ArgumentNotNullOrEmptyString(branchName, "branchName");

			var branch = repository.Branches[branchName];
			// The lookup can return null while the repository is still empty; only a name equal to
			// HEAD, ignoring case, falls back to HEAD.
			if (branch == null && branchName.Equals(repository.Head.FriendlyName, StringComparison.OrdinalIgnoreCase)) {
				branch = repository.GetHeadSafe();
			}
			return branch;
		}

		/// <summary>
		/// This is a orphan-branch-safe version of IRepository.Head
		/// </summary>
		/// <param name="repository"></param>
		/// <returns></returns>
		public static Branch GetHeadSafe(this IRepository repository)
		{
			if (!repository.Info.IsHeadUnborn)
				return repository.Head;

			// An orphaned HEAD is wrapped in OrphanedBranch instead of being returned as it is.
			return new OrphanedBranch(repository.Head);
		}

		public static void SetRemoteOriginUrl(this IRepository repository, string url)
		{
			if (string.IsNullOrEmpty(url)) {
				// An empty or null url removes the origin url and fetch refspec from the local
				// config only.
				repository.Config.Unset("remote.origin.url", ConfigurationLevel.Local);
				repository.Config.Unset("remote.origin.fetch", ConfigurationLevel.Local);
			} else {
				repository.Config.Set("remote.origin.url", url, ConfigurationLevel.Local);
				repository.Config.Set("remote.origin.fetch", "+refs/heads/*:refs/remotes/origin/*", ConfigurationLevel.Local);
			}
		}

		/// <summary>
		/// Determines whether the specified exception has a certain error category. We need this
		/// because sometimes (frustratingly) the exception is wrapped by LibGit2 causing us to
		/// be unable to catch it properly.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the specified exception has a certain error category; otherwise, <c>false</c>.
		/// </returns>
		/// <param name='exception'>
		/// The exception to inspect.
		/// </param>
		/// <param name='category'>
		/// The error category to look for.
		/// </param>
		[SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
		public static bool IsGitErrorCategory(this LibGit2SharpException exception, GitErrorCategory category)
		{
			// Without the category entry the exception counts as not matching, rather than
			// throwing.
			if (!exception.Data.Contains("libgit2.category")) {
				return false;
			}
			try {
				// Ideally this should be a unboxing cast... e.g. (GitErrorCategory)exception.Data["libgit2.category"]
				// HOWEVER: This causes an error so math is used so we can stay away from (explicitly) casting to the enum type
				var ret = (int)exception.Data["libgit2.category"] == (int)category;
				return ret;
			} catch (InvalidCastException) {
				return false;
			}
		}

		/// <summary>
		/// Checks whether this branch has a remote with tip for the same branch name
		/// </summary>
		/// <param name="branch"></param>
		public static bool HasRemote(this Branch branch)
		{
			try {
				// Any exception raised while reading the tracked branch is logged and treated as
				// having no remote.
				return !branch.IsRemote && branch.IsTracking && branch.TrackedBranch.Tip != null;
			} catch (Exception e) {
				log.ErrorException("Could not determine whether this has remote so we're going to say no for now.", e);
				return false;
			}
		}

		/// <summary>
		/// In libgit2 v0.20.0 we introduced a bug where you the proxy can end up as the empty string in
		/// the general config rather than living in the Repository's config. This causes an issue when
		/// cloning because the Repo's config takes priority over the general config.
		/// 
		/// This method removes both empty string proxies in the general config that could cause issues
		/// (the one in Repository and the one in general). This method should be called on every repository
		/// we have a handle to when we need a repository for any reason (clone or otherwise).
		/// </summary>
		public static void FixUpBadProxyConfig(this IRepository repository)
		{
			// The local level is cleaned before the global level.
			FixUpBadProxyConfig(repository, ConfigurationLevel.Local);
			FixUpBadProxyConfig(repository, ConfigurationLevel.Global);
		}

		/// <summary>
		/// Returns true if the author of the commit is the same as the committer.
		/// </summary>
		/// <param name="commit"></param>
		/// <returns></returns>
		public static bool AuthorIsSameAsCommitter(this Commit commit)
		{
			// Author and committer must both be present and have the same name and email, compared
			// with ordinal string equality.
			return commit.Author != null
				&& commit.Committer != null
				&& commit.Author.Name == commit.Committer.Name
				&& commit.Author.Email == commit.Committer.Email;
		}
	}
}
