/*
 * Backs a sync button. It follows the selected repository and branch, keeps ahead/behind counts
 * and refresh/sync flags, and derives NeedsSync, IsSynced, UnknownSyncState and a tooltip from
 * them. RefreshAheadByAndBehindByCounts asks the git client for counts and stores them in AheadBy
 * and BehindBy. Synchronize runs a branch sync, feeds its progress into the progress properties
 * and, when the run ends, calls RepositoryViewModel.RefreshHead, zeroes the counts and emits on
 * SynchronizationComplete. Branch must be set before either operation runs.
 */
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.ViewModels;
using NLog;
using ReactiveUI;
using ReactiveUI.Xaml;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;

namespace GitHub.Models
{
    /// <summary>
    /// Exported through MEF as ISyncButtonViewModel; the container builds it with the constructor
    /// marked ImportingConstructor.
    /// </summary>
    [Export(typeof(ISyncButtonViewModel))]
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable",
        Justification = "Observables are automatically disposed OnComplete")]
    public class Sync : ReactiveObject, ISyncButtonViewModel
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly IGitClient gitClient;
        readonly ObservableAsPropertyHelper<IRepositoryViewModel> repositoryViewModel;
        readonly ObservableAsPropertyHelper<IRepositoryModel> repository;
        readonly ObservableAsPropertyHelper<IBranchModel> branch;
        readonly ObservableAsPropertyHelper<bool> hasRemoteToSyncTo;
        readonly ObservableAsPropertyHelper<bool> isBranchPublished;
        readonly ObservableAsPropertyHelper<bool> needsSync;
        readonly ObservableAsPropertyHelper<bool> isSynched;
        readonly ObservableAsPropertyHelper<bool> unknownSyncState;
        /// <summary>
        /// Emits one Unit for each NotifySynchronizationComplete call, which happens when a sync
        /// ends and again after a retry's abort of a rebase or merge.
        /// </summary>
        readonly Subject<Unit> synchronizationComplete;
        readonly ObservableAsPropertyHelper<string> toolTip;

        /// <summary>
        /// Written by a refresh and set to zero by ResetAheadBehindCounts; when both are zero, the
        /// tooltip shows the "checking" text instead of counts.
        /// </summary>
        int aheadBy;
        int behindBy;
        bool isRefreshing;
        bool isSynchronizing;
        string synchronizingProgressText;
        int synchronizingProgressValue;

        [ImportingConstructor]
        public Sync(IRepositoryViewModelSelection repositorySelection, IHistoryCommitState history, IGitClient gitClient)
        {
            Ensure.ArgumentNotNull(repositorySelection, "repositorySelection");
            Ensure.ArgumentNotNull(history, "history");
            Ensure.ArgumentNotNull(gitClient, "gitClient");

            this.gitClient = gitClient;
            this.synchronizationComplete = new Subject<Unit>();

            // repository view model, current branch, current branch's syncstatus
            repositoryViewModel = repositorySelection.WhenAny(x => x.CurrentRepositoryViewModel, x => x.Value)
                                                     .ToProperty(this, x => x.RepositoryViewModel, null, null, false);

            // Each of these helpers watches a property chain that starts at the repository
            // selection, so changing the repository or its current branch updates them. Reference
            // values start as null and the boolean ones start as false.
            repository = repositorySelection.WhenAny(x => x.CurrentRepositoryViewModel.Model, x => x.Value)
                                            .ToProperty(this, x => x.Repository, null, null, false);

            branch = repositorySelection.WhenAny(x => x.CurrentRepositoryViewModel.Branches.CurrentBranch, x => x.Value)
                                           .ToProperty(this, x => x.Branch, null, null, false);

            hasRemoteToSyncTo = repositorySelection.WhenAny(x => x.CurrentRepositoryViewModel.Model.HasRemote, x => x.Value)
                                               .ToProperty(this, x => x.HasRemoteToSyncTo, false, null, false);

            isBranchPublished = repositorySelection.WhenAny(x => x.CurrentRepositoryViewModel.Branches.CurrentBranch.IsPublished, x => x.Value)
                                               .ToProperty(this, x => x.IsBranchPublished, false, null, false);

            // NeedsSync is true when there are commits to push or pull and no refresh is running,
            // or whenever history reports local-only commits even during a refresh. Both inputs are
            // combined, so a count update cannot clear a true value from history.
            needsSync = this.WhenAny(x => x.BehindBy, y => y.AheadBy, z => z.IsRefreshing,
                    (behind, ahead, refreshing) => (behind.Value > 0 || ahead.Value > 0) && !refreshing.Value)
                .CombineLatest(history.WhenAny(x => x.HasLocalOnlyCommits, x => x.Value), (counts, localOnly) => counts || localOnly)
                .ToProperty(this, x => x.NeedsSync, false, null, false);

            // True only when NeedsSync is false and no refresh is running; during a refresh both
            // this and usually NeedsSync are false.
            isSynched = this.WhenAny(x => x.NeedsSync, y => y.IsRefreshing,
                    (needSync, refreshing) => !needSync.Value && !IsRefreshing)
                .ToProperty(this, x => x.IsSynced, false, null, false);

            // Covers the gap between the two states. Example: IsRefreshing true with no local-only
            // commits makes NeedsSync false and IsSynced false, so this is true.
            unknownSyncState = this.WhenAny(x => x.NeedsSync, y => y.IsSynced, (x, y) => !x.Value && !y.Value)
                .ToProperty(this, x => x.UnknownSyncState, false, null, false);

            // The selector ignores the six values and returns the sender. CalcTooltip then reads
            // the current properties, so any change to one of these inputs rebuilds the whole
            // text.
            toolTip = this.WhenAny(x => x.AheadBy, x => x.BehindBy, x => x.IsRefreshing, x => x.IsSynchronizing, x => x.SynchronizingProgressValue, x => x.SynchronizingProgressText,
                    (a, b, c, d, e, f) => a.Sender)
                .Select(x => CalcTooltip())
                .ToProperty(this, x => x.ToolTip, null, null, false);
        }

        public ReactiveAsyncCommand TogglePublishStateCommand { get; private set; }

        public IRepositoryViewModel RepositoryViewModel
        {
            get { return repositoryViewModel.Value; }
        }

        public IRepositoryModel Repository
        {
            get { return repository.Value; }
        }

        public IBranchModel Branch
        {
            get { return branch.Value; }
        }

        public int AheadBy
        {
            get { return aheadBy; }
            set { this.RaiseAndSetIfChanged(ref aheadBy, value); }
        }

        public int BehindBy
        {
            get { return behindBy; }
            set { this.RaiseAndSetIfChanged(ref behindBy, value); }
        }

        public bool HasRemoteToSyncTo
        {
            get { return hasRemoteToSyncTo.Value; }
        }

        public bool IsBranchPublished
        {
            get { return isBranchPublished.Value; }
        }

        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set { this.RaiseAndSetIfChanged(ref isRefreshing, value); }
        }
        public bool IsSynchronizing
        {
            get { return isSynchronizing; }
            set { this.RaiseAndSetIfChanged(ref isSynchronizing, value); }
        }

        public bool IsSynced { get { return isSynched.Value; } }

        public bool NeedsSync
        {
            get { return needsSync.Value; }
        }

        public bool UnknownSyncState
        {
            get { return unknownSyncState.Value; }
        }

        public IObservable<Unit> SynchronizationComplete { get { return synchronizationComplete; } }

        public string SynchronizingProgressText
        {
            get { return synchronizingProgressText; }
            set { this.RaiseAndSetIfChanged(ref synchronizingProgressText, value); }
        }

        public int SynchronizingProgressValue
        {
            get { return synchronizingProgressValue; }
            set { this.RaiseAndSetIfChanged(ref synchronizingProgressValue, value); }
        }

        public string ToolTip
        {
            get { return toolTip.Value; }
        }

        /// <summary>
        /// Returns an observable that emits one Unit and completes, without touching IsRefreshing,
        /// when Branch is null or not published. Otherwise it starts a count query that can fetch
        /// first when doFetch is true.
        /// </summary>
        public IObservable<Unit> RefreshAheadByAndBehindByCounts(bool doFetch = false)
        {
            if (Branch == null)
            {
                log.Error("Branch was not updated before refresh was called");
                return Observable.Return(Unit.Default);
            }

            if (!Branch.IsPublished)
            {
                log.Info("Refresh ahead/behind counts skipped b/c branch isn't published or is null");
                return Observable.Return(Unit.Default);
            }

            return ObservableEx.CurrentOrCreate(() =>
            {
                // Set before the query starts so NeedsSync ignores stale counts while it runs. The
                // Finally in GetAheadAndBehindCounts clears it again.
                IsRefreshing = true;
                var refreshObservable = GetAheadAndBehindCounts(doFetch);
                // Stores Item1 as AheadBy and Item2 as BehindBy. On error the failure is only
                // logged and the previous counts stay in place.
                refreshObservable.Subscribe(x =>
                {
                    AheadBy = x.Item1;
                    BehindBy = x.Item2;
                }, ex => log.WarnException("Couldn't refresh ahead/behind", ex));

                return refreshObservable.AsCompletion();
            }, null);
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Automatically disposed when the observable completes.")]
        public IObservable<Unit> Synchronize(bool mergeInsteadOfRebase = false)
        {
            // The Branch check sits inside the factory, so it is evaluated when the observable is
            // created here rather than earlier.
            return ObservableEx.CurrentOrCreate(() =>
            {
                if (Branch == null)
                {
                    log.Error("Branch was not updated before refresh was called");
                    return Observable.Return(Unit.Default);
                }

                // Progress is reset before IsSynchronizing is raised, so the first syncing tooltip
                // shows 0% with no leftover text.
                SynchronizingProgressText = String.Empty;
                SynchronizingProgressValue = 0;
                IsSynchronizing = true;

                // SyncBranch emits (percent, text) pairs, which are observed on
                // RxApp.DeferredScheduler. Finally clears IsSynchronizing and notifies completion
                // after success or failure. Multicast shares one sync run between the progress
                // subscription below and the returned completion.
                var synchronizingObservable = gitClient.Remote.SyncBranch(Repository, Branch.Name, mergeInsteadOfRebase)
                    .ObserveOn(RxApp.DeferredScheduler)
                    .Finally(() =>
                    {
                        IsSynchronizing = false;
                        NotifySynchronizationComplete();
                    })
                    .Multicast(new Subject<Tuple<int, string>>());

                // Connect starts the sync at once, even before any caller subscribes to the
                // returned observable.
                synchronizingObservable.Connect();

                synchronizingObservable
                    .Subscribe(x =>
                    {
                        SynchronizingProgressValue = x.Item1;
                        SynchronizingProgressText = x.Item2;
                    }, e =>
                    {
                        // Shows the failure to the user. Only when the user chooses RetryOperation
                        // does the code abort the rebase or merge, and then it notifies completion
                        // a second time.
                        StandardUserErrors.ShowUserThatSyncFailed(e, Repository)
                                .Where(x => x == RecoveryOptionResult.RetryOperation)
                                .SelectMany(x => gitClient.AbortRebaseOrMerge(Repository)).Subscribe(_ => NotifySynchronizationComplete());
                    });

                return synchronizingObservable.AsCompletion();
            }, null);
        }

        /// <summary>
        /// Builds the text for one of three cases. While syncing at 40% with progress text, it
        /// gives "syncing… (40%)", a line break and then that text. When both counts are zero it
        /// gives the checking message. With AheadBy 1 and BehindBy 3 it gives "sync this branch
        /// (ahead by 1 commit, behind by 3 commits)", because a count of exactly 1 drops the "s".
        /// </summary>
        string CalcTooltip()
        {
            var sb = new StringBuilder();

            if (IsSynchronizing)
            {
                sb.AppendFormat("syncing… ({0}%)", SynchronizingProgressValue);
                if (!String.IsNullOrEmpty(SynchronizingProgressText))
                {
                    sb.AppendLine();
                    sb.Append(SynchronizingProgressText);
                }
            }
            else if (AheadBy == 0 && BehindBy == 0)
            {
                sb.Append("Checking to see if this branch is in sync");
            }
            else
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "sync this branch (ahead by {0} commit{1}, behind by {2} commit{3})",
                    AheadBy, AheadBy == 1 ? "" : "s", BehindBy, BehindBy == 1 ? "" : "s");
            }

            var ret = sb.ToString();
            // An empty builder result is returned as null rather than as an empty string.
            return String.IsNullOrEmpty(ret) ? null : ret;
        }

        /// <summary>
        /// Zeroing both counts moves the tooltip to the checking text. It also leaves NeedsSync
        /// true only when history reports local-only commits.
        /// </summary>
        public void ResetAheadBehindCounts()
        {
            AheadBy = BehindBy = 0;
        }

        /// <summary>
        /// Uses Repository and Branch.Name without a null check, so it relies on callers having
        /// already checked Branch. Finally clears IsRefreshing on completion, error or
        /// unsubscription.
        /// </summary>
        IObservable<Tuple<int, int>> GetAheadAndBehindCounts(bool doFetch = false)
        {
            log.Info(CultureInfo.InvariantCulture, "Getting ahead/behind counts {0}", doFetch ? "and running a full fetch." : "but skipping the fetch.");

            return gitClient.Remote.GetAheadByAndBehindByCounts(Repository, Branch.Name, doFetch)
                           .Finally(() => { IsRefreshing = false; });
        }

        /// <summary>
        /// SynchronizationComplete is signalled at once; the counts are reset only later, when
        /// RefreshHead emits.
        /// </summary>
        void NotifySynchronizationComplete()
        {
            RepositoryViewModel.RefreshHead()
                .Subscribe(x => ResetAheadBehindCounts());
            this.synchronizationComplete.OnNext(Unit.Default);
        }
    }
}
