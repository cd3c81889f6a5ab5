using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.Primitives;
using GitHub.RepositoryConnections;
using LibGit2Sharp;

namespace GitHub
{
    /// <summary>
    /// Base contract. IExclusiveRepositoryConnection extends it, so every member here is also
    /// available through an exclusive connection.
    /// </summary>
    public interface IConcurrentRepositoryConnection
    {
        /// <summary>
        /// True if the HEAD was updated at least once
        /// </summary>
        bool HeadUpdated { get; }

        /// <summary>
        /// True if the working directory was updated at least once
        /// </summary>
        bool WorkingDirectoryUpdated { get; }

        /// <summary>
        /// Fetches the local commits on the current branch of the <paramref name="repository"/>.
        /// </summary>
        IObservable<IReadOnlyList<ICommitModel>> GetLocalCommitsOnCurrentBranch(IRepositoryModel repository);

        /// <summary>
        /// Fetches the list of <see cref="GitHub.Models.CommittedFile"/> for the <paramref name="commit"/>.
        /// </summary>
        IObservable<IReadOnlyList<CommittedFile>> GetCommittedFiles(ICommitModel commit, IRepositoryModel repository);

        /// <summary>
        /// Get the number of files for the <paramref name="sha"/>.
        /// </summary>
        IObservable<int> GetFileCount(Sha sha);

        /// <summary>
        /// Determines whether the repository has commits made on the <paramref name="branch"/> that
        /// have not yet been pushed.
        /// </summary>
        /// <param name="branch">The branch to check.</param>
        /// <returns>True if the branch has unpushed commits; otherwise false.</returns>
        IObservable<bool> HasLocalCommitsOnBranch(IBranchModel branch);

        IObservable<string> GitDirectory { get; }

        IObservable<string> WorkingDirectory { get; }

        IObservable<string> GetRemoteCanonicalName(string canonicalName);

        IObservable<Unit> Fetch();

        /// <summary>
        /// prune and refspecs are set per call. Because refspecs is a params array, callers may
        /// omit it and an empty array is passed.
        /// </summary>
        IObservable<Unit> Fetch(bool prune, params string[] refspecs);

        IObservable<Unit> FetchAndFastForward(string upstreamRemoteName);

        IObservable<Unit> DeleteBranchFromRemote(string remoteBranchName);

        IObservable<Unit> DeleteBranchFromRemote(ITrackingBranch trackingBranch);

        IObservable<Unit> PruneRemote(string remoteName);

        IObservable<string> GetRemoteOriginUrl();

        IObservable<IDictionary<string, UriString>> GetRemotesSafe();

        IObservable<IReadOnlyList<Branch>> GetBranches();

        IObservable<RepositorySettings> ReadRepositorySettings();

        IObservable<IBranchModel> GetBranch(string remoteName, string branchName, string defaultBranch = null);

        IObservable<Branch> CreateBranch(string name, string basedOnBranch);

        /// <summary>
        /// sha is a plain string here, while GetFileCount, GetCommit and FindMergeBase take a Sha.
        /// </summary>
        IObservable<Stream> LoadContentForFile(string sha, string fileRelativePath, int maximumSize);

        /// <summary>
        /// Unlike the parameterless Fetch, this overload names the remote and yields an int instead
        /// of Unit.
        /// </summary>
        IObservable<int> Fetch(string remote);

        IObservable<Unit> DeleteBranch(string branchName);

        IObservable<Head> GetHead();

        IObservable<IHeadModel> GetHeadModel(IRepositoryModel repository);

        /// <summary>
        /// Yields branch names one at a time rather than as a list. IGitClient.GetRecentBranchNames
        /// returns a list instead.
        /// </summary>
        IObservable<string> GetRecentBranchNames();

        IObservable<IReadOnlyList<CommitMessage>> GetMessagesForUniqueCommits(string baseBranch, string compareBranch, int maxCommits);

        IObservable<ICommitModel> FindMergeBase(Sha a, Sha b);

        IObservable<IReadOnlyList<ICommitModel>> FilterCommits(GitHub.Helpers.CommitFilter filter, int maxCommits);


        IObservable<Status> GitStatus();

        IObservable<bool> MergeStatus(string baseBranch, string compareBranch);

        IObservable<IReadOnlyList<string>> GenerateDiffForFile(string sha, string relativePath);

        /// <summary>
        /// Yields ProgressResult values, so callers can report progress while the push runs.
        /// </summary>
        IObservable<ProgressResult> PushBranchToRemote(string branchName);

        IObservable<bool> IsGitLfsEnabled();

        IObservable<ProgressResult> UploadMedia();

        /// <summary>
        /// Entries arrive one per notification rather than as a single list.
        /// </summary>
        IObservable<GitLfsAttributeEntry> LoadGitLfsAttributeEntries();

        IObservable<AheadBehind> GetAheadBehindCounts(string branchName);

        IObservable<bool> IsMerged(string tip, string baseBranch);

        IObservable<Unit> PruneMergedBranches(string defaultBranch);

        IObservable<ICommitModel> GetCommit(Sha sha);

        /// <summary>
        /// The result type allows null, so callers must handle a commit without a timestamp.
        /// </summary>
        IObservable<DateTimeOffset?> GetTimestampForCommit(Sha sha);

        /// <summary>
        /// Paths arrive one per notification, not collected into a list.
        /// </summary>
        IObservable<string> GetPathsInCommitTree(Sha sha);
    }
}
