/*
 * Sample IGitClient in which every member throws NotImplementedException, block-bodied and
 * expression-bodied alike. The throw happens synchronously when the method is called, before any
 * observable is built. A caller therefore sees the exception at the call site, not through OnError
 * on a subscription. The class holds no state and touches no repository, so any git operation
 * reached through it fails at once.
 */
using GitHub.Helpers;
using GitHub.IO;
using GitHub.Models;
using GitHub.Primitives;
using GitHub.RepositoryConnections;
using GitHub.ViewModels;
using LibGit2Sharp;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;

namespace GitHub.SampleData
{
    [ExcludeFromCodeCoverage]
    public class GitClientDesigner : IGitClient
    {
        /// <summary>
        /// Wrapping a call in Observable.Defer would move this synchronous exception into the
        /// OnError path of whoever subscribes to the deferred sequence.
        /// </summary>
        public IObservable<Unit> SetUpGlobalGitLfsFilters()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The two CheckoutBranch overloads differ in every parameter. This one takes a view model
        /// and an old branch model. The next takes a repository model and a canonical name string,
        /// and yields a LibGit2Sharp Branch. The compiler picks between them by argument types, and
        /// both throw.
        /// </summary>
        public IObservable<IOldBranchModel> CheckoutBranch(IRepositoryViewModel repo, IOldBranchModel branch)
        {
            throw new NotImplementedException();
        }

        public IObservable<LibGit2Sharp.Branch> CheckoutBranch(IRepositoryModel repo, string canonicalName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// basedOnBranch is optional and defaults to null, so a two-argument call such as
        /// CreateBranch(repo, "topic") binds here with basedOnBranch null. The body still throws
        /// before reading either argument.
        /// </summary>
        public IObservable<IOldBranchModel> CreateBranch(IRepositoryViewModel repo, string name, string basedOnBranch = null)
        {
            throw new NotImplementedException();
        }

        public IObservable<bool> MergeStatus(IRepositoryModel repository, string baseBranch, string compareBranch)
        {
            throw new NotImplementedException();
        }

        public IObservable<Unit> DeleteBranch(IRepositoryModel repo, string branchName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// DeleteBranchFromRemote is overloaded on its second parameter: a remote branch name
        /// string or an ITrackingBranch. Passing a literal null there does not compile, because it
        /// converts equally well to both types.
        /// </summary>
        public IObservable<Unit> DeleteBranchFromRemote(IRepositoryModel repo, string remoteBranchName)
        {
            throw new NotImplementedException();
        }

        public IObservable<Unit> DeleteBranchFromRemote(IRepositoryModel repo, ITrackingBranch trackedBranch)
        {
            throw new NotImplementedException();
        }

        public IObservable<Unit> PruneRemote(IRepositoryModel repository, string remoteName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// DiscardChanges comes in a collection form and a single-file form. An array or list of
        /// UncommittedFile binds to this IEnumerable overload, and a single instance binds to the
        /// next one.
        /// </summary>
        public IObservable<Unit> DiscardChanges(IRepositoryModel repository, IEnumerable<UncommittedFile> files)
        {
            throw new NotImplementedException();
        }

        public IObservable<Unit> DiscardChanges(IRepositoryModel repository, UncommittedFile file)
        {
            throw new NotImplementedException();
        }

        public IObservable<RepositorySettings> GetRepositorySettings(IRepositoryModel repository)
        {
            throw new NotImplementedException();
        }

        public IObservable<IReadOnlyList<IOldBranchModel>> LoadBranchesForRepo(IRepositoryViewModel repo)
        {
            throw new NotImplementedException();
        }

        public IObservable<IBranchModel> GetBranch(IRepositoryModel repo, string remoteName, string branchName)
        {
            throw new NotImplementedException();
        }

        public IObservable<ITrackingBranch> GetTrackingBranch(IRepositoryModel repository, IBranchModel branch)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Explicit interface implementation: this PushBranchToRemote is reachable only through an
        /// IGitClient-typed reference. The public PushBranchToRemote further down takes a branch
        /// name string and is a separate overload callable on the class itself.
        /// </summary>
        IObservable<Unit> IGitClient.PushBranchToRemote(IRepositoryModel repository, IBranchModel branch)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// From here on members use expression bodies with throw expressions and behave like the
        /// block-bodied members above. This LoadBranchesForRepo takes an IRepositoryModel and
        /// yields IBranchModel items, unlike the earlier overload taking a view model and yielding
        /// IOldBranchModel items.
        /// </summary>
        public IObservable<IReadOnlyList<IBranchModel>> LoadBranchesForRepo(IRepositoryModel repo) => throw new NotImplementedException();
        public IObservable<IReadOnlyList<string>> LoadDiffLinesForFile(CommittedFile file) => throw new NotImplementedException();
        public IObservable<IReadOnlyList<string>> LoadDiffLinesForFile(UncommittedFile uncommittedFile) => throw new NotImplementedException();
        public IObservable<IReadOnlyList<CommittedFile>> LoadFiles(ICommitModel commit, IRepositoryModel repository) => throw new NotImplementedException();
        public IObservable<List<IUncommittedFileViewModel>> LoadFilesInWorkingDirectory(IRepositoryModel repository) => throw new NotImplementedException();
        public IObservable<Stream> LoadContentForGitLfsFile(IRepositoryModel repository, ICommitIdentity commit, string fileRelativePath, int maximumSize) => throw new NotImplementedException();
        public IObservable<Stream> LoadContentForFile(IRepositoryModel repository, ICommitIdentity commit, string fileRelativePath, int maximumSize) => throw new NotImplementedException();
        public IObservable<Unit> MergeBranch(IRepositoryModel repo, IOldBranchModel mergeBase) => throw new NotImplementedException();
        public IObservable<Unit> PushBranchToRemote(IRepositoryModel repository, string branchName) => throw new NotImplementedException();
        public IObservable<Unit> ResetHard(IRepositoryModel repo, ICommitIdentity tip) => throw new NotImplementedException();
        public IObservable<Unit> ResetToCommit(IRepositoryModel repository, ICommitIdentity commit, bool useParent) => throw new NotImplementedException();
        public IObservable<Unit> RevertCommit(IRepositoryModel repo, ICommitIdentity commit) => throw new NotImplementedException();
        public IObservable<Unit> SaveGitAttributesFile(IRepositoryModel repo, string attributes) => throw new NotImplementedException();
        public IObservable<Unit> SaveOriginUrl(IRepositoryModel repo, UriString originUri) => throw new NotImplementedException();
        public IObservable<Unit> SaveGitIgnoreFile(IRepositoryModel repo, string ignoreFileContents) => throw new NotImplementedException();
        public IObservable<string> GetRemoteCanonicalName(IOldBranchModel branch) => throw new NotImplementedException();
        public IObservable<Unit> AddIgnore(IRepositoryModel repository, string ignoreSpec) => throw new NotImplementedException();
        public IObservable<Unit> RemoveIgnore(IRepositoryModel repository, string ignoreSpec) => throw new NotImplementedException();
        public IObservable<string> GetMergeMessage(IRepositoryModel repo) => throw new NotImplementedException();
        public IObservable<bool> IsMerging(IRepositoryModel repo) => throw new NotImplementedException();
        public IObservable<Unit> UpdateSubmodules(IRepositoryModel repository) => throw new NotImplementedException();
        /// <summary>
        /// Fetch(repo) can only bind to this overload, since the next one needs an explicit prune
        /// flag. Once prune is given, refspecs may be omitted: Fetch(repo, true) binds below with
        /// refspecs as an empty array.
        /// </summary>
        public IObservable<Unit> Fetch(IRepositoryModel repo) => throw new NotImplementedException();
        public IObservable<Unit> Fetch(IRepositoryModel repo, bool prune, params string[] refspecs) => throw new NotImplementedException();
        public IObservable<IReadOnlyList<string>> GetRecentBranchNames(IRepositoryModel repository, int maxBranches) => throw new NotImplementedException();
        public IObservable<ProgressResult> PullCurrentBranch(IRepositoryModel repository, PullStrategy pullStrategy) => throw new NotImplementedException();
        public IObservable<Unit> FixUpBadProxyConfig(IRepositoryModel repository) => throw new NotImplementedException();
        public IObservable<string> GetRemoteOriginUrl(IRepositoryModel repository) => throw new NotImplementedException();
        public IObservable<Unit> SetRemoteOriginUrl(IRepositoryModel repository, UriString cloneUrl) => throw new NotImplementedException();
        public IObservable<IDictionary<string, UriString>> GetRemotes(IRepositoryModel repository) => throw new NotImplementedException();
        /// <summary>
        /// The element type here is Exception itself rather than Unit, yet the method throws on
        /// call instead of emitting one.
        /// </summary>
        public IObservable<Exception> CheckForCorruption(IRepositoryModel repository) => throw new NotImplementedException();
        public IObservable<bool> IsGitLfsEnabled(IRepositoryModel repository) => throw new NotImplementedException();
        public IObservable<Head> CheckoutCommit(IRepositoryModel repo, string commitSha) => throw new NotImplementedException();
        /// <summary>
        /// The four git LFS attribute members share GitLfsAttributeEntry. Load is typed as an
        /// observable of single entries rather than a list, while Remove, Add and Save each take a
        /// sequence of entries. All four throw.
        /// </summary>
        public IObservable<GitLfsAttributeEntry> LoadGitLfsAttributeEntries(IRepositoryModel repository) => throw new NotImplementedException();
        public IObservable<Unit> RemoveGitLfsAttributes(IRepositoryModel repository, IEnumerable<GitLfsAttributeEntry> entries) => throw new NotImplementedException();
        public IObservable<Unit> AddGitLfsAttributes(IRepositoryModel repository, IEnumerable<GitLfsAttributeEntry> entries) => throw new NotImplementedException();
        public IObservable<Unit> SaveGitLfsAttributes(IRepositoryModel repository, IEnumerable<GitLfsAttributeEntry> entries) => throw new NotImplementedException();
        public IObservable<Unit> FetchAndFastForward(IRepositoryModel repository) => throw new NotImplementedException();
    }
}
