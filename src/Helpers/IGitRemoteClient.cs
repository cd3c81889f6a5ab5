/*
 * Declares the remote git operations run against a repository model: syncing a branch by merge or
 * rebase, counting how far a branch is ahead and behind (optionally fetching first), cloning, and
 * pulling. Each operation returns an observable of number pairs or number-and-string pairs.
 */
using System;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.Helpers
{
    public interface IGitRemoteClient : IEnableLogger
    {
        IObservable<Tuple<int, string>> SyncBranch(IRepositoryModel repo, string branchName, bool mergeInsteadOfRebase);
        IObservable<Tuple<int,int>> GetAheadByAndBehindByCounts(IRepositoryModel repo, string branchName, bool doFetch);

        IObservable<Tuple<int, string>> CloneRepository(IRepositoryModel repo, string destinationDirectory, string localRepoName);
        IObservable<Tuple<int, string>> PullAndRebaseCurrentBranch(IRepositoryModel repository);
        IObservable<Tuple<int, string>> PullCurrentBranch(IRepositoryModel repository);
    }
}
