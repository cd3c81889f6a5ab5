using System;
using System.Collections.Generic;
using System.Reactive;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.Primitives;
using GitHub.RepositoryConnections;
using LibGit2Sharp;

namespace GitHub
{
    /// <summary>
    /// Represents a connection to a remote git repository.
    /// </summary>
    public interface IExclusiveRepositoryConnection : IConcurrentRepositoryConnection
    {
        /// <summary>
        /// Counterpart of RemoveIgnore. Both take the same ignoreSpec form.
        /// </summary>
        IObservable<Unit> AddIgnore(string ignoreSpec);

        IObservable<Unit> RemoveIgnore(string ignoreSpec);

        /// <summary>
        /// Commits the staged files to the locally cloned repository.
        /// </summary>
        /// <param name="files">The files to commit.</param>
        /// <param name="commitMessage">The commit message.</param>
        /// <returns>An observable.</returns>
        IObservable<Commit> Commit(IReadOnlyList<IStageable> files, string commitMessage);

        /// <summary>
        /// Updates the local repository on disk to a given branch.
        /// </summary>
        /// <param name="branch">The branch to check out.</param>
        /// <returns>The checked out branch.</returns>
        IObservable<Branch> CheckoutBranch(string branch);

        /// <summary>
        /// This overload also takes the branch and remote canonical names and yields a Branch. The
        /// single-argument form yields the Head instead.
        /// </summary>
        IObservable<Branch> CheckoutTreeish(string treeish, string branchCanonicalName, string remoteCanonicalName);

        /// <summary>
        /// Updates the local repository on disk to given treeish (commit, tag, branch).
        /// </summary>
        /// <param name="treeish">The target treeish.</param>
        /// <returns>The checkout notifications</returns>
        IObservable<Head> CheckoutTreeish(string treeish);


        /// <summary>
        /// Takes a plain string, whereas SetRemoteOriginUrl and IGitClient.SaveOriginUrl take a
        /// UriString.
        /// </summary>
        IObservable<Unit> SaveOriginUrl(string originUrl);

        IObservable<Unit> SaveGitIgnoreFile(string gitIgnore);

        IObservable<Unit> SaveGitAttributesFile(string gitAttributes);

        /// <summary>
        /// Merges the given branch into the currently checked out one.
        /// </summary>
        /// <param name="baseBranchName">The branch to merge into the current one.</param>
        /// <returns>An observable that completes when the merge is done.</returns>
        IObservable<Unit> MergeBranch(string baseBranchName);

        IObservable<Unit> UpdateSubmodules();

        /// <summary>
        /// Takes a sha string. ResetToCommit adds the choice of resetting to the parent commit.
        /// </summary>
        IObservable<Unit> ResetHard(string commitSha);

        /// <summary>
        /// Resets the current HEAD to the specified commit.
        /// </summary>
        /// <param name="commitSha">The commit to reset to.</param>
        /// <param name="useParent">Whether to reset to the specified commit or the commit's parent.</param>
        /// <returns>An observable that completes when the reset is done.</returns>
        IObservable<Unit> ResetToCommit(string commitSha, bool useParent);

        /// <summary>
        /// Reverts the given commit by creating a new commit.
        /// </summary>
        /// <param name="commitSha">The commit to revert.</param>
        /// <returns>An observable that completes when the revert is done.</returns>
        IObservable<Unit> RevertCommit(string commitSha);

        /// <summary>
        /// Pulls origin via merge or rebase
        /// </summary>
        /// <remarks>
        /// This method will checkout the local branch if it doesn't exist
        /// and associate it with the tracking branch in a way that is
        /// compatible with LibGit2Sharp.
        /// </remarks>
        /// <param name="branchName">Name of local branch</param>
        /// <param name="pullStrategy">Merge or Rebase strategy</param>
        IObservable<ProgressResult> SyncPull(string branchName, PullStrategy pullStrategy);

        /// <summary>
        /// Acts on whatever branch is current. SyncPull names the local branch instead.
        /// </summary>
        IObservable<ProgressResult> PullCurrentBranch(PullStrategy pullStrategy);

        /// <summary>
        /// Single-file form only. IGitClient also offers an overload for a sequence of files.
        /// </summary>
        IObservable<Unit> DiscardChanges(UncommittedFile file);

        /// <summary>
        /// Takes patch text rather than a path. StagePath stages a whole path.
        /// </summary>
        IObservable<Unit> StagePatch(string patchContents);

        /// <summary>
        /// Takes only a message. Commit also receives the files to include.
        /// </summary>
        IObservable<Commit> CreateCommit(string message);

        IObservable<Unit> StagePath(string relativePath);

        /// <summary>
        /// Remove, Add and Save take the same entry type that LoadGitLfsAttributeEntries yields, so
        /// loaded entries can be passed back.
        /// </summary>
        IObservable<Unit> RemoveGitLfsAttributes(IEnumerable<GitLfsAttributeEntry> entries);

        IObservable<Unit> AddGitLfsAttributes(IEnumerable<GitLfsAttributeEntry> entries);

        IObservable<Unit> SaveGitLfsAttributes(IEnumerable<GitLfsAttributeEntry> entries);


        /// <summary>
        /// Clear any conflicts introduced by a canceled merge.
        /// </summary>
        IObservable<Unit> AbortMerge();

        IObservable<Unit> AbortRebaseOrMerge();

        IObservable<Unit> SetRemoteOriginUrl(UriString url);

        IObservable<Unit> FixUpBadProxyConfig();

        IObservable<Unit> SetRemoteUpstream(UriString url);
    }
}
