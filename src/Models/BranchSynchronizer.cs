/*
 * Coordinates two user commands for the current branch: synchronizing it with its remote and
 * toggling whether it is published. Both commands log in to the repository's host first and run
 * the rest only when login succeeds. Synchronizing pulls, then pushes when needed, under an
 * exclusive repository connection. Progress goes to SynchronizingProgress on the main thread and
 * completion is signalled through SynchronizationComplete. A separate fetch-and-fast-forward path
 * goes through a static provider shared by every instance. Branch is the state all these paths
 * read, so it must be set before any command does useful work.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using GitHub.Extensions;
using GitHub.Helpers;
using NLog;
using Newtonsoft.Json;
using ReactiveUI;
using System.Globalization;
using GitHub.Models;
using GitHub.ViewModels;
using GitHub.Api;
using Akavache;
using Octokit;

namespace GitHub.Models
{
    /// <summary>
    /// The class holds subjects and property helpers but is not disposable itself; the attribute
    /// records that these are left to finish with their observables.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification="Observables are automatically disposed OnComplete")]
    public class BranchSynchronizer : ReactiveObject, IBranchSynchronizer
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so every BranchSynchronizer uses this one provider; it is handed the instance
        /// and calls back into that instance's FetchAndFastForwardImpl.
        /// </summary>
        static readonly SerializedObservableProvider<BranchSynchronizer, Unit> refreshLocalBranchesProvider
            = new SerializedObservableProvider<BranchSynchronizer, Unit>(sync => sync.FetchAndFastForwardImpl());

        readonly IRepositoryModel repository;
        readonly IRepositoryViewModel viewModel;
        readonly IRepositoryHosts repositoryHosts;
        readonly IUsageTracker usageTracker;

        readonly Subject<Unit> synchronizationComplete;
        readonly ObservableAsPropertyHelper<bool> isSynchronizing;
        readonly ObservableAsPropertyHelper<bool> isPublishing;
        readonly BehaviorSubject<IObservable<bool>> synchronizeCanExecuteSubject;
        readonly Subject<bool> refreshingSubject = new Subject<bool>();

        int synchronizingProgress;

        IOldBranchModel branch;

        public BranchSynchronizer(
            IRepositoryModel repository,
            IRepositoryHosts repositoryHosts,
            IRepositoryViewModel viewModel,
            IUsageTracker usageTracker)
        {
            Ensure.ArgumentNotNull(repository, "repository");
            Ensure.ArgumentNotNull(repositoryHosts, "repositoryHosts");
            Ensure.ArgumentNotNull(viewModel, "viewModel");
            Ensure.ArgumentNotNull(usageTracker, "usageTracker");

            this.repository = repository;
            this.repositoryHosts = repositoryHosts;
            this.viewModel = viewModel;
            this.usageTracker = usageTracker;

            synchronizationComplete = new Subject<Unit>();

            // Starts with a stream that yields false, so Synchronize is disabled until
            // SetSynchronizeCommandCanExecute supplies a real condition. Switch then follows only
            // the most recently supplied stream and drops the previous one.
            synchronizeCanExecuteSubject = new BehaviorSubject<IObservable<bool>>(Observable.Return(false));
            var synchronizeCanExecute = synchronizeCanExecuteSubject.Switch();

            Synchronize = ReactiveCommand.CreateAsyncObservable(synchronizeCanExecute, _ => GetLoginAndSynchronize());
            isSynchronizing = Synchronize.IsExecuting.ToProperty(this, x => x.IsSynchronizing);

            // Publishing is enabled only while Branch is non-null, re-evaluated whenever Branch
            // changes.
            var publishCanExecute = this.WhenAny(vm => vm.Branch, a => a.Value)
                .Select(branch => branch != null);
            PublishBranchCommand = ReactiveCommand.CreateAsyncObservable(publishCanExecute, _ => GetLoginAndPublish());
            // Starts false so IsPublishing reads correctly before the command has ever run.
            isPublishing = PublishBranchCommand.IsExecuting.ToProperty(this, x => x.IsPublishing, false);
        }

        public ReactiveCommand<Unit> Synchronize { get; private set; }
        public ReactiveCommand<Unit> PublishBranchCommand { get; private set; }

        public void SetSynchronizeCommandCanExecute(IObservable<bool> canExecute)
        {
            // Replaces the whole can-execute condition rather than pushing a single value; the
            // Switch built in the constructor moves to this new stream.
            synchronizeCanExecuteSubject.OnNext(canExecute);
        }

        public IOldBranchModel Branch
        {
            get { return branch; }
            set { this.RaiseAndSetIfChanged(ref branch, value); }
        }

        public int SynchronizingProgress
        {
            get { return synchronizingProgress; }
            set { this.RaiseAndSetIfChanged(ref synchronizingProgress, value); }
        }

        public bool IsSynchronizing
        {
            get { return isSynchronizing.Value; }
        }

        public bool IsPublishing
        {
            get { return isPublishing.Value; }
        }

        public IObservable<Unit> SynchronizationComplete
        {
            get { return synchronizationComplete; }
        }

        public IObservable<Unit> FetchAndFastForward()
        {
            return refreshLocalBranchesProvider.Get(this);
        }

        IObservable<Unit> GetLoginAndPublish()
        {
            // A declined login yields false, which is filtered out, so the branch's publish state
            // is left untouched. Any failure is shown to the user and swallowed. The error type
            // depends on Branch.IsPublished when the failure is caught: a published branch reports
            // PublishFailed, an unpublished one ShareFailed.
            return repositoryHosts.LogInToRepository(repository)
                .Where(loggedIn => loggedIn)
                .SelectMany(_ => Branch.TogglePublishStateCommand.ExecuteAsync())
                .Catch<Unit, Exception>(ex =>
                {
                    ErrorType error = Branch.IsPublished ? ErrorType.PublishFailed : ErrorType.ShareFailed;
                    return StandardUserErrors.ShowUserErrorMessage(ex, error).AsCompletion();
                });
        }

        IObservable<Unit> FetchAndFastForwardImpl()
        {
            // Deferred so that Branch is read when the caller subscribes, not when this method is
            // called. A null Branch yields a single Unit without opening a connection.
            return Observable.Defer(() =>
            {
                if (Branch == null)
                {
                    return Observable.Return(Unit.Default);
                }

                // Raises the refreshing flag before connecting; the Finally below lowers it
                // whether the fetch succeeds, fails or is cancelled.
                refreshingSubject.OnNext(true);
                return repository.CreateConcurrentConnection(conn =>
                    {
                        // Fetches from the branch repository's upstream remote first, and only
                        // after that prunes branches merged into its default branch.
                        return conn.FetchAndFastForward(Branch.Repository.UpstreamRemoteName)
                            .ContinueAfter(() => conn.PruneMergedBranches(Branch.Repository.DefaultBranch));
                    })
                    .Finally(() => refreshingSubject.OnNext(false));
            })
            .AsCompletion()
            .Catch<Unit, Exception>(ex =>
            {
                // A failed refresh is only logged as a warning and turned into a normal single
                // Unit, so callers never see the error.
                log.Warn("Failed to refresh ahead/behind counts", ex);
                return Observable.Return(Unit.Default);
            });
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification="Automatically disposed when the observable completes.")]
        IObservable<Unit> GetLoginAndSynchronize()
        {
            // As with publishing, a declined login yields false, which is filtered out, so nothing
            // is synchronized.
            return repositoryHosts.LogInToRepository(repository)
                .Where(loggedIn => loggedIn)
                .SelectMany(_ => SynchronizeImplementation())
                .Catch<Unit, Exception>(ex =>
                {
                    log.Error("Synchronization failed", ex);
                    return StandardUserErrors.ShowUserThatSyncFailed(ex).SelectUnit();
                });
        }

        IObservable<Unit> SynchronizeImplementation()
        {
            // Guards against synchronizing before Branch has been assigned; logs it and completes
            // with one Unit instead of throwing.
            if (Branch == null)
            {
                log.Error("Branch was not updated before refresh was called");
                return Observable.Return(Unit.Default);
            }

            // The label joins the working directory and branch name, for example "C:\src\app -
            // main", and is used in both the timing log and the completion log.
            var repositoryLabel = string.Format(CultureInfo.InvariantCulture, "{0} - {1}", repository.LocalWorkingDirectory, Branch.Name);
            var stopwatch = StopwatchEx.StartStopwatch(log, "sync repository " + repositoryLabel);
            // Failures inside SyncBranch are shown to the user here. The Finally then fires
            // SynchronizationComplete and stops the stopwatch on success and on failure alike.
            return SyncBranch(Branch.Name)
                .Catch<ProgressResult, Exception>(ShowSyncFailedUserError)
                .Finally(() =>
                {
                    NotifySyncComplete(repositoryLabel);
                    stopwatch.Dispose();
                })
                .AsCompletion();
        }

        private void NotifySyncComplete(string repositoryLabel)
        {
            log.Info("Completing sync for " + repositoryLabel);
            synchronizationComplete.OnNext(Unit.Default);
        }

        IObservable<ProgressResult> ShowSyncFailedUserError(Exception ex)
        {
            // After the sync-failed message, the view model's merge-failed command runs for each
            // value that message emits; Switch keeps only the latest run. Once that finishes, a
            // final result with 0 and "Sync Failed" takes the place of the failed sync stream.
            return StandardUserErrors.ShowUserThatSyncFailed(ex)
                .Select(_ => viewModel.ShowMergeFailed.ExecuteAsync())
                .Switch()
                .ContinueAfter(() => Observable.Return(new ProgressResult(0, "Sync Failed")));
        }

        IObservable<ProgressResult> SyncBranch(string branchName)
        {
            Ensure.ArgumentNotNullOrEmptyString(branchName, "branchName");

            // Holds an exclusive connection for the whole sync. Each time the remote branch or the
            // local commit list emits, a new pull-and-push sequence is built, and Concat runs
            // these sequences one after another.
            return repository.CreateExclusiveConnection(conn =>
                    conn.GetBranch(null, branchName)
                    .CombineLatest(conn.GetLocalCommitsOnCurrentBranch(repository), (branch, localCommits) =>
                    {
                        var latestLocalCommit = localCommits.FirstOrDefault();
                        if (latestLocalCommit != null)
                        {
                            log.Info(CultureInfo.InvariantCulture, "Sync has latest unpublished commit SHA: '{0}'", latestLocalCommit.Sha);
                        }

                        // Any local commit with more than one parent forces a merge pull;
                        // otherwise only a fast-forward is attempted.
                        var hasMergeCommit = localCommits.Any(c => c.ParentCount > 1);
                        var pullStrategy = hasMergeCommit ? PullStrategy.Merge : PullStrategy.FastForward;

                        // A missing remote branch is not an error here: the pull is skipped and
                        // any push below still runs.
                        var syncChanges = conn.SyncPull(branchName, pullStrategy)
                            .Catch<ProgressResult, RemoteBranchDoesNotExistException>(_ => Observable.Empty<ProgressResult>());

                        // Pushes when the branch has no tracking remote or has at least one local
                        // commit; a tracking branch with no local commits is only pulled.
                        if (!branch.IsTracking || latestLocalCommit != null)
                        {
                            syncChanges = syncChanges.Concat(conn.PushBranchToRemote(branchName));
                        }

                        // The sync count rises only when the sequence completes, not on each
                        // progress value or on error.
                        return syncChanges
                            .Do(_ => {}, usageTracker.IncrementSyncCount);
                    })
                    .Concat()
                )
                .CatchMissingRepositoryAndThrowUserError()
                .Do(x => log.Debug(CultureInfo.InvariantCulture, "Sync Progress: {0} - {1}%", x.ProgressText, x.ProgressValue))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(x =>
                {
                    SynchronizingProgress = x.ProgressValue;
                });
        }
    }
}
