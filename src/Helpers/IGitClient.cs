/*
 * Declares the git operations the application drives, each returning an IObservable that reports
 * either a result or completion. Calls with no data to return yield Unit. Most calls take an
 * IRepositoryModel. Branch checkout, creation and listing also have IRepositoryViewModel forms,
 * which work with IOldBranchModel instead of IBranchModel or LibGit2Sharp types. The operations
 * cover branches and remotes, working-directory changes and diffs, file contents, resets and
 * reverts, ignore and attributes files, fetching and pulling, submodules, certificate-free
 * configuration fixes and Git LFS attribute entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Models;
using GitHub.Primitives;
using GitHub.Services;
using GitHub.RepositoryConnections;
using GitHub.ViewModels;

namespace GitHub.Helpers
{
    public interface IGitClient
    {
        /// <summary>
        /// There are two overloads: this one uses view-model branch types, while the next takes a
        /// canonical branch name and yields a LibGit2Sharp Branch.
        /// </summary>
        IObservable<IOldBranchModel> CheckoutBranch(IRepositoryViewModel repo, IOldBranchModel branch);

        IObservable<LibGit2Sharp.Branch> CheckoutBranch(IRepositoryModel repo, string canonicalName);

        /// <summary>
        /// Takes the commit as a sha string and yields a Head rather than a branch.
        /// </summary>
        IObservable<Head> CheckoutCommit(IRepositoryModel repo, string commitSha);

        /// <summary>
        /// basedOnBranch becomes null when the caller omits it.
        /// </summary>
        IObservable<IOldBranchModel> CreateBranch(IRepositoryViewModel repo, string name, string basedOnBranch = null);

        /// <summary>
        /// Both branches are given by name, and the comparison yields a single bool.
        /// </summary>
        IObservable<bool> MergeStatus(IRepositoryModel repository, string baseBranch, string compareBranch);

        IObservable<Unit> DeleteBranch(IRepositoryModel repo, string branchName);

        /// <summary>
        /// These overloads accept the remote branch either as a name string or as an
        /// ITrackingBranch.
        /// </summary>
        IObservable<Unit> DeleteBranchFromRemote(IRepositoryModel repo, string remoteBranchName);

        IObservable<Unit> DeleteBranchFromRemote(IRepositoryModel repo, ITrackingBranch trackedBranch);

        IObservable<Unit> PruneRemote(IRepositoryModel repository, string remoteName);

        /// <summary>
        /// There are single-file and multi-file overloads; both take UncommittedFile values and
        /// yield Unit.
        /// </summary>
        IObservable<Unit> DiscardChanges(IRepositoryModel repository, UncommittedFile file);

        IObservable<Unit> DiscardChanges(IRepositoryModel repository, IEnumerable<UncommittedFile> files);

        IObservable<RepositorySettings> GetRepositorySettings(IRepositoryModel repository);

        /// <summary>
        /// The view-model overload yields IOldBranchModel items, while the IRepositoryModel
        /// overload below yields IBranchModel items.
        /// </summary>
        IObservable<IReadOnlyList<IOldBranchModel>> LoadBranchesForRepo(IRepositoryViewModel repo);

        IObservable<IBranchModel> GetBranch(IRepositoryModel repo, string remoteName, string branchName);

        IObservable<ITrackingBranch> GetTrackingBranch(IRepositoryModel repository, IBranchModel branch);

        IObservable<IReadOnlyList<IBranchModel>> LoadBranchesForRepo(IRepositoryModel repo);

        /// <summary>
        /// Diff lines can be loaded for either a committed or an uncommitted file; neither overload
        /// takes a repository.
        /// </summary>
        IObservable<IReadOnlyList<string>> LoadDiffLinesForFile(CommittedFile file);

        IObservable<IReadOnlyList<string>> LoadDiffLinesForFile(UncommittedFile uncommittedFile);

        IObservable<IReadOnlyList<CommittedFile>> LoadFiles(ICommitModel commit, IRepositoryModel repository);

        IObservable<List<IUncommittedFileViewModel>> LoadFilesInWorkingDirectory(IRepositoryModel repository);

        /// <summary>
        /// Both content loaders take a commit identity, a repository-relative path and an int
        /// maximumSize, and yield a Stream. This one is the Git LFS variant.
        /// </summary>
        IObservable<Stream> LoadContentForGitLfsFile(IRepositoryModel repository, ICommitIdentity commit, string fileRelativePath, int maximumSize);

        IObservable<Stream> LoadContentForFile(IRepositoryModel repository, ICommitIdentity commit, string fileRelativePath, int maximumSize);

        IObservable<Unit> MergeBranch(IRepositoryModel repo, IOldBranchModel mergeBase);

        IObservable<Unit> PushBranchToRemote(IRepositoryModel repository, string branchName);

        IObservable<Unit> PushBranchToRemote(IRepositoryModel repository, IBranchModel branch);

        IObservable<Unit> ResetHard(IRepositoryModel repo, ICommitIdentity tip);

        /// <summary>
        /// useParent selects whether the reset target is the given commit or that commit's parent.
        /// </summary>
        IObservable<Unit> ResetToCommit(IRepositoryModel repository, ICommitIdentity commit, bool useParent);

        IObservable<Unit> RevertCommit(IRepositoryModel repo, ICommitIdentity commit);

        IObservable<Unit> SaveGitAttributesFile(IRepositoryModel repo, string attributes);

        IObservable<Unit> SaveOriginUrl(IRepositoryModel repo, UriString originUri);

        IObservable<Unit> SaveGitIgnoreFile(IRepositoryModel repo, string ignoreFileContents);

        IObservable<string> GetRemoteCanonicalName(IOldBranchModel branch);

        IObservable<Unit> AddIgnore(IRepositoryModel repository, string ignoreSpec);

        IObservable<Unit> RemoveIgnore(IRepositoryModel repository, string ignoreSpec);

        IObservable<string> GetMergeMessage(IRepositoryModel repo);

        IObservable<bool> IsMerging(IRepositoryModel repo);

        IObservable<Unit> UpdateSubmodules(IRepositoryModel repository);

        /// <summary>
        /// This overload takes no prune flag or refspecs; the next takes both, with the refspecs as
        /// a params array.
        /// </summary>
        IObservable<Unit> Fetch(IRepositoryModel repo);

        IObservable<Unit> Fetch(IRepositoryModel repo, bool prune, params string[] refspecs);

        /// <summary>
        /// maxBranches defaults to 5 when omitted.
        /// </summary>
        IObservable<IReadOnlyList<string>> GetRecentBranchNames(IRepositoryModel repository, int maxBranches = 5);

        IObservable<ProgressResult> PullCurrentBranch(IRepositoryModel repository, PullStrategy pullStrategy);

        IObservable<Unit> FixUpBadProxyConfig(IRepositoryModel repository);

        IObservable<string> GetRemoteOriginUrl(IRepositoryModel repository);

        IObservable<Unit> SetRemoteOriginUrl(IRepositoryModel repository, UriString cloneUrl);

        IObservable<IDictionary<string, UriString>> GetRemotes(IRepositoryModel repository);

        /// <summary>
        /// The element type is Exception, so any problem found can arrive as a value in the
        /// sequence rather than only as an error notification.
        /// </summary>
        IObservable<Exception> CheckForCorruption(IRepositoryModel repository);

        /// <summary>
        /// Unlike the other LFS calls, this one takes no repository.
        /// </summary>
        IObservable<Unit> SetUpGlobalGitLfsFilters();

        IObservable<bool> IsGitLfsEnabled(IRepositoryModel repository);

        /// <summary>
        /// Yields entries one at a time as separate elements, not as a single list.
        /// </summary>
        IObservable<GitLfsAttributeEntry> LoadGitLfsAttributeEntries(IRepositoryModel repository);

        /// <summary>
        /// The remove, add and save calls each take an enumerable of entries and yield Unit.
        /// </summary>
        IObservable<Unit> RemoveGitLfsAttributes(IRepositoryModel repository, IEnumerable<GitLfsAttributeEntry> entries);

        IObservable<Unit> AddGitLfsAttributes(IRepositoryModel repository, IEnumerable<GitLfsAttributeEntry> entries);

        IObservable<Unit> SaveGitLfsAttributes(IRepositoryModel repository, IEnumerable<GitLfsAttributeEntry> entries);

        IObservable<Unit> FetchAndFastForward(IRepositoryModel repository);
    }
}
