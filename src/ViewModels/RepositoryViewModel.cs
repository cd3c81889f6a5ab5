/*
 * Wires the repository model to its child view models in the constructor, mostly through
 * observables. HEAD, the chosen base branch, a new pull request and the graphRefresh subject each
 * trigger a fresh graph build. Pages of earlier commits arrive through loadedGraphs and are merged
 * into the same stream without a rebuild. Busy flags from committing, syncing, publishing,
 * checkout, branch creation, update and revert combine into IsBusy, which gates sync and
 * background refresh. Refreshes follow a fixed order: HEAD first, which also triggers the graph,
 * then the branch lists, then the working directory and the open pull requests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using GitHub.Api;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.Models;
using GitHub.Services;
using GitHub.UI;
using GitHub.ViewModels.ComparisonGraph;
using NLog;
using ReactiveUI;

namespace GitHub.ViewModels
{
    /// <summary>
    /// The workspace of one repository: the changes and the commit form, the history, the branch
    /// switcher and the new-branch popup, sync and publish, the pull request, the comparison graph,
    /// the tutorial, the tools menu and the settings. It joins them: the graph's sync, update and
    /// view-branch buttons, the history's "load earlier", a commit's revert, the branch chosen in
    /// the switcher, and the refreshes after a background fetch or when the program comes back to
    /// the front.
    /// </summary>
    public class RepositoryViewModel : ReactiveObject, IRepositoryViewModel
    {
        /// <summary>
        /// Receives failures from commands whose errors are logged rather than shown to the user.
        /// </summary>
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Upper limit passed to FilterCommits for each page that GetCommits loads.
        /// </summary>
        const int commitsPerPage = 100;

        readonly IAppContext appContext;
        readonly ICommitFetcher commitFetcher;
        readonly IBranchFetcher branchFetcher;
        readonly IBrowser browser;
        readonly IShellViewModel shell;
        readonly ISelectedCommitViewModel selectedCommit;
        /// <summary>
        /// Pushed by RefreshHead after HEAD has been read again; it is one of the triggers that
        /// rebuild the graph.
        /// </summary>
        readonly Subject<Unit> graphRefresh = new Subject<Unit>();
        /// <summary>
        /// Carries a graph extended with a loaded page of commits, so the page reaches the graph
        /// view without a full rebuild.
        /// </summary>
        readonly Subject<IGraph> loadedGraphs = new Subject<IGraph>();

        /// <summary>
        /// These helpers back the read-only properties below and raise change notifications when
        /// their sources emit.
        /// </summary>
        readonly ObservableAsPropertyHelper<HeadViewModel> head;
        readonly ObservableAsPropertyHelper<bool> isBusy;
        readonly ObservableAsPropertyHelper<bool> isNotBusy;
        readonly ObservableAsPropertyHelper<bool> isCheckingOutBranch;
        readonly ObservableAsPropertyHelper<bool> noCommitsVisible;
        readonly ObservableAsPropertyHelper<bool> historyLoadingVisible;
        readonly ObservableAsPropertyHelper<bool> isLostOnDisk;
        readonly ObservableAsPropertyHelper<RepositoryViewType> visibleView;
        readonly ObservableAsPropertyHelper<IBranchViewModel> baseBranch;
        readonly ObservableAsPropertyHelper<bool> isPopupVisible;

        INewCommitViewModel newCommit;
        CommitToolTipViewModel commitToolTip;
        bool createPrVisible;
        bool isSourceListCollapsed;

        public RepositoryViewModel(IRepositoryModel repository, ICommitFetcher commitFetcher, IBranchFetcher branchFetcher,
            IAppContext appContext, IObservable<Unit> appBecameActive)
        {
            Ensure.ArgumentNotNull(repository, "repository");
            Ensure.ArgumentNotNull(commitFetcher, "commitFetcher");
            Ensure.ArgumentNotNull(branchFetcher, "branchFetcher");
            Ensure.ArgumentNotNull(appContext, "appContext");
            Ensure.ArgumentNotNull(appBecameActive, "appBecameActive");

            this.appContext = appContext;
            this.commitFetcher = commitFetcher;
            this.branchFetcher = branchFetcher;

            Model = repository;
            GitClient = appContext.GitClient;
            CommittedFilesFetcher = appContext.Get<ICommittedFileForklift>();
            AvatarProvider = appContext.Get<IHostAvatarProvider>().Get(repository);
            InlineTextProvider = appContext.Get<IInlineTextProvider>();
            browser = appContext.Get<IBrowser>();
            shell = appContext.Get<IShellViewModel>();
            var usageTracker = appContext.Get<IUsageTracker>();

            // Shared by both branch selectors and the create-branch popup.
            var prerequisitesAvailable = shell.WhenAny(x => x.IsPreRequisitesLoaded, x => x.Value);

            // A new HeadViewModel is made for each change of HEAD, and null while the model has no
            // HEAD.
            head = repository.WhenAny(x => x.Head, x => x.Value)
                .Select(x => x != null ? new HeadViewModel(x) : null)
                .ToProperty(this, x => x.Head);
            isLostOnDisk = repository.WhenAny(x => x.IsLostOnDisk, x => x.Value)
                .ToProperty(this, x => x.IsLostOnDisk);

            // Branches keeps the old branch model of HEAD, which the commit form, sync and publish
            // work with; the switcher and the base chooser list the branches as view models.
            Branches = new BranchesViewModel(this, GitClient, usageTracker);
            // The switcher starts on HEAD and may select it. The base chooser keeps the default
            // settings.
            BranchSelector = new BranchSelectionViewModel(repository, prerequisitesAvailable)
            {
                DefaultSelection = BranchSelection.Head,
                AllowSelectingHead = true
            };
            BaseBranchSelector = new BranchSelectionViewModel(repository, prerequisitesAvailable);
            CreateBranch = new CreateBranchPopupViewModel(repository, GitClient, prerequisitesAvailable);

            NewCommit = new NewCommitViewModel(this, appContext.Get<IAutoCompleteAdvisor>(), appContext.Get<ICommitCreator>(),
                GitClient, usageTracker);

            Sync = new BranchSynchronizer(repository, appContext.Get<IRepositoryHosts>(), this, usageTracker);
            // Keeps the synchronizer pointed at whatever branch the branch list reports as
            // current.
            this.WhenAny(x => x.Branches.CurrentBranch, x => x.Value)
                .Subscribe(branch => Sync.Branch = branch);

            // A branch chosen in the switcher is checked out; the switcher also settles on HEAD
            // after each refresh, which needs no checkout.
            var checkout = ReactiveCommand.CreateAsyncObservable(branch => Checkout((IBranchModel)branch));
            checkout.ThrownExceptions.Subscribe(ex => ex.ShowUserErrorMessage(ErrorType.BranchCheckoutFailed));
            // Checkout is skipped when the chosen branch has HEAD's canonical name. For example,
            // with HEAD on refs/heads/main, choosing main does nothing and choosing another branch
            // checks it out. A null or detached HEAD always leads to a checkout.
            BranchSelector.WhenAny(x => x.SelectedBranch, x => x.Value)
                .WhereNotNull()
                .Where(branch => Head == null || Head.IsDetached || branch.CanonicalName != Head.Branch.CanonicalName)
                .Subscribe(branch => checkout.Execute(branch));
            // StartWith(false) gives the branch list's command a value from the start, so
            // CombineLatest can emit before that command ever runs.
            isCheckingOutBranch = checkout.IsExecuting
                .CombineLatest(Branches.CheckoutBranch.IsExecuting.StartWith(false), (a, b) => a || b)
                .ToProperty(this, x => x.IsCheckingOutBranch);

            ShowMergeFailed = ReactiveCommand.CreateAsyncObservable(_ => ShowMergeFailedImpl());
            ShowMergeFailed.ThrownExceptions.Subscribe(ex => log.Warn("Could not show the merge in progress", ex));

            // The graph's sync button publishes a repository without a remote (the popup opens next
            // to the button) and otherwise syncs the branch, with the graph's animation meanwhile.
            var syncFromGraph = ReactiveCommand.CreateAsyncObservable(rect => SyncFromGraph((Rect)rect));
            syncFromGraph.ThrownExceptions.Subscribe(ex => log.Warn("Sync from the graph failed", ex));
            var update = ReactiveCommand.CreateAsyncObservable(_ => UpdateFromBase());
            update.ThrownExceptions.Subscribe(ex => log.Warn("Update from the base branch failed", ex));
            // Opens the base branch chooser as a popup.
            var showBranchSwitcher = ReactiveCommand.CreateAsyncObservable(_ =>
            {
                BaseBranchSelector.IsPopupVisible = true;
                return Observable.Return(Unit.Default);
            });
            var showCommitToolTip = ReactiveCommand.CreateAsyncObservable(ShowCommitToolTip);
            showCommitToolTip.ThrownExceptions.Subscribe(ex => log.Warn("Could not show the commit's tooltip", ex));
            // Clearing CommitToolTip removes the tooltip; ShowCommitToolTip sets a new one.
            var hideCommitToolTip = ReactiveCommand.CreateAsyncObservable(_ =>
            {
                CommitToolTip = null;
                return Observable.Return(Unit.Default);
            });

            // The pull request form receives the busy state and the sync command, so it can take
            // part in syncing while nothing else is running.
            var newPullRequest = new NewPullRequestViewModel(repository, GitClient, InlineTextProvider,
                this.WhenAny(x => x.IsBusy, x => x.Value), Sync.Synchronize, BaseBranchSelector, browser, usageTracker);
            PullRequest = new PullRequestViewModel(repository, newPullRequest);

            PublishToHost = new PublishToHostPopupViewModel(appContext.Get<IDashboardAccountsListViewModel>(), this,
                appContext.Get<IPublishToHostFactory>(), appContext.Get<ILoginToGitHubForEnterpriseViewModel>(),
                appContext.Get<ILoginToGitHubViewModel>(), appContext.Events);
            this.WhenAny(x => x.Branches.CurrentBranch, x => x.Value)
                .Subscribe(branch => PublishToHost.CurrentBranch = branch);

            // The graph is built again when HEAD moves, another base branch is chosen, a pull
            // request appears for the branch, or after a refresh; commits loaded for "load
            // earlier" come in between. Switch keeps only the latest build.
            var rebuild = Observable.Merge(
                repository.WhenAny(x => x.Head, x => x.Value).SelectUnit(),
                BaseBranchSelector.WhenAny(x => x.SelectedBranch, x => x.Value).SelectUnit(),
                newPullRequest.WhenAny(x => x.PullRequest, x => x.Value != null).DistinctUntilChanged().SelectUnit(),
                graphRefresh);
            // Switch drops a build that is still running when a new trigger arrives. Merge then
            // adds the pages from loadedGraphs. Replay(1) with RefCount shares one subscription
            // and hands the latest graph to late subscribers.
            var graphs = rebuild
                .Select(_ => BuildGraph())
                .Switch()
                .Merge(loadedGraphs)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Replay(1)
                .RefCount();

            // The graph view calls back into ViewBranch and GetCommits for its buttons and for
            // paging commits.
            ComparisonGraph = new ComparisonGraphViewModel(graphs, syncFromGraph, update, ViewBranch, GetCommits,
                showBranchSwitcher, showCommitToolTip, hideCommitToolTip);

            selectedCommit = new SelectedCommitViewModel(repository, appContext.Get<IWindows>(), InlineTextProvider,
                appContext.Get<IDiffViewModelFactory>(), browser);
            // The commit view's revert button reverts the selected commit on the current branch; a
            // revert that stops on conflicts is shown as a stopped merge is.
            var revert = ReactiveCommand.CreateAsyncObservable(selectedCommit.WhenAny(x => x.SelectedCommit, x => x.Value != null),
                _ => GitClient.RevertCommit(repository, selectedCommit.SelectedCommit.Model).ContinueAfter(RefreshHead)
                    .Catch<Unit, MergeConflictsGitException>(ex => ShowMergeFailed.ExecuteAsync()));
            revert.ThrownExceptions.Subscribe(ex => ex.ShowUserErrorMessage(ErrorType.Global));
            selectedCommit.Revert = revert;
            // Tells the commit view when HEAD is detached; a null HEAD counts as not detached.
            this.WhenAny(x => x.Head, x => x.Value)
                .Subscribe(x => selectedCommit.IsDetachedHead = x != null && x.IsDetached);

            var loadMoreCommits = ReactiveCommand.CreateAsyncObservable(_ => LoadMoreCommits());
            loadMoreCommits.ThrownExceptions.Subscribe(ex => log.Warn("Could not load earlier commits", ex));
            // The history follows the graph's selection and ignores a cleared selection.
            History = new HistoryViewModel(repository, selectedCommit, commitFetcher, loadMoreCommits,
                ComparisonGraph.WhenAny(x => x.Selection, x => x.Value).WhereNotNull());

            OptionsMenu = new RepositoryOptionsMenu(this, GitClient, appContext.Get<IGitShellLauncher>(), browser);

            OpenInExternalProgram = new OpenInExistingProgramViewModel(appContext.Get<IExternalProgramLauncher>(), appContext.OperatingSystem)
            {
                Repository = repository
            };

            // Only tutorial repositories get a tutorial. Its steps advance on these signals: the
            // branch switcher opening, a branch being created, a commit, CreatePrVisible turning
            // true and a pull request being created.
            if (repository.IsTutorial)
            {
                Tutorial = new TutorialViewModel(this, usageTracker,
                    BranchSelector.WhenAny(x => x.IsPopupVisible, x => x.Value).Where(x => x).SelectUnit(),
                    CreateBranch.Create,
                    NewCommit.CreateCommit.SelectUnit(),
                    this.WhenAny(x => x.CreatePrVisible, x => x.Value).Where(x => x).SelectUnit(),
                    newPullRequest.Create.SelectUnit())
                {
                    IsActive = true
                };
            }

            // CombineLatest emits only after all seven sources have a value, hence
            // StartWith(false) on the two command flags. IsBusy is true when any of them is true,
            // and DistinctUntilChanged suppresses repeats.
            isBusy = new[]
                {
                    this.WhenAny(x => x.NewCommit.IsCommitting, x => x.Value),
                    Sync.WhenAny(x => x.IsSynchronizing, x => x.Value),
                    Sync.WhenAny(x => x.IsPublishing, x => x.Value),
                    this.WhenAny(x => x.IsCheckingOutBranch, x => x.Value),
                    CreateBranch.WhenAny(x => x.IsCreatingBranch, x => x.Value),
                    update.IsExecuting.StartWith(false),
                    revert.IsExecuting.StartWith(false)
                }
                .CombineLatest(busy => busy.Any(x => x))
                .DistinctUntilChanged()
                .ToProperty(this, x => x.IsBusy);
            // Starts as true so bindings see "not busy" before isBusy first emits.
            isNotBusy = this.WhenAny(x => x.IsBusy, x => !x.Value)
                .ToProperty(this, x => x.IsNotBusy, true);
            // Sync can run only while nothing is busy and the repository has a remote.
            Sync.SetSynchronizeCommandCanExecute(this.WhenAny(x => x.IsBusy, x => x.Model.HasRemote,
                (busy, hasRemote) => !busy.Value && hasRemote.Value));

            // Shows the changes view when nothing is selected or the uncommitted changes are
            // selected; any other selection shows the history.
            visibleView = ComparisonGraph.WhenAny(x => x.Selection, x => x.Value)
                .Select(x => x == null || x.Type == GraphSelectionType.UncommittedChanges
                    ? RepositoryViewType.Changes
                    : RepositoryViewType.History)
                .ToProperty(this, x => x.VisibleView);
            // Shown only once the graph has loaded, so an empty list during loading is not
            // reported as "no commits".
            noCommitsVisible = this.WhenAny(x => x.VisibleView, x => x.History.HasCommits, x => x.ComparisonGraph.ComparisonGraph,
                    (view, hasCommits, graph) => view.Value == RepositoryViewType.History && !hasCommits.Value && graph.Value != null)
                .ToProperty(this, x => x.NoCommitsVisible);
            // The history view shows loading for as long as no graph exists.
            historyLoadingVisible = this.WhenAny(x => x.VisibleView, x => x.ComparisonGraph.ComparisonGraph,
                    (view, graph) => view.Value == RepositoryViewType.History && graph.Value == null)
                .ToProperty(this, x => x.HistoryLoadingVisible);
            baseBranch = BaseBranchSelector.WhenAny(x => x.SelectedBranchViewModel, x => x.Value)
                .ToProperty(this, x => x.BaseBranch);

            // True while any of the six popups is open; HidePopups below closes the same six.
            isPopupVisible = new[]
                {
                    CreateBranch.WhenAny(x => x.IsPopupVisible, x => x.Value),
                    BranchSelector.WhenAny(x => x.IsPopupVisible, x => x.Value),
                    BaseBranchSelector.WhenAny(x => x.IsPopupVisible, x => x.Value),
                    OptionsMenu.WhenAny(x => x.IsPopupVisible, x => x.Value),
                    PublishToHost.WhenAny(x => x.IsPopupVisible, x => x.Value),
                    this.WhenAny(x => x.OpenInExternalProgram.IsPopupVisible, x => x.Value)
                }
                .CombineLatest(visible => visible.Any(x => x))
                .ToProperty(this, x => x.IsPopupVisible);
            HidePopups = ReactiveCommand.Create();
            HidePopups.Subscribe(_ =>
            {
                CreateBranch.IsPopupVisible = false;
                BranchSelector.IsPopupVisible = false;
                BaseBranchSelector.IsPopupVisible = false;
                OptionsMenu.IsPopupVisible = false;
                PublishToHost.IsPopupVisible = false;
                OpenInExternalProgram.IsPopupVisible = false;
            });

            ShowSourceList = ReactiveCommand.Create();

            // Refreshing needs a local clone that has finished cloning and is still on disk.
            var canRefresh = repository.WhenAny(x => x.IsCloning, x => x.HasLocal, x => x.IsLostOnDisk,
                (cloning, hasLocal, lost) => !cloning.Value && hasLocal.Value && !lost.Value);
            Refresh = ReactiveCommand.CreateAsyncObservable(canRefresh, _ => RefreshImpl());
            Refresh.ThrownExceptions.Subscribe(ex => ex.ShowUserErrorMessage(ErrorType.RefreshFailed));
            // The background refresh also waits until nothing is busy. Its failures are only
            // logged, while Refresh shows them to the user.
            BackgroundRefresh = ReactiveCommand.CreateAsyncObservable(
                canRefresh.CombineLatest(this.WhenAny(x => x.IsBusy, x => x.Value), (can, busy) => can && !busy),
                _ => RefreshImpl());
            BackgroundRefresh.ThrownExceptions.Subscribe(ex => log.Warn("Background refresh failed", ex));

            var canBrowseToPullRequest = newPullRequest.WhenAny(x => x.PullRequest, x => x.Value != null);
            // Enabled only while the pull request form holds a pull request, whose Url is opened
            // in the browser.
            BrowseToPullRequest = ReactiveCommand.CreateAsyncObservable(canBrowseToPullRequest, _ =>
            {
                browser.OpenUrl(new Uri(newPullRequest.PullRequest.Url));
                return Observable.Return(Unit.Default);
            });

            // After a sync the branches, the graph and the pull requests are read again; after a
            // git operation that changed files, the changes list.
            Sync.SynchronizationComplete
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(_ => RefreshHeadAndBranches().ContinueAfter(PullRequest.RefreshOpenPullRequests)
                    .Catch<Unit, Exception>(ex =>
                    {
                        // The error is logged and swallowed so that the subscription to
                        // SynchronizationComplete survives a failed refresh. Switch abandons a
                        // refresh still running when another sync completes.
                        log.Warn("Refresh after sync failed", ex);
                        return Observable.Empty<Unit>();
                    }))
                .Switch()
                .Subscribe();
            repository.WorkingDirectoryUpdated
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => NewCommit.RefreshWorkingDirectory().Subscribe());
            // The refresh is skipped while the repository is lost on disk.
            appBecameActive
                .Where(_ => !repository.IsLostOnDisk)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => BackgroundRefresh.TryExecute());
        }

        public bool IsBusy { get { return isBusy.Value; } }

        public bool IsNotBusy { get { return isNotBusy.Value; } }

        public bool IsCheckingOutBranch { get { return isCheckingOutBranch.Value; } }

        public bool NoCommitsVisible { get { return noCommitsVisible.Value; } }

        public bool HistoryLoadingVisible { get { return historyLoadingVisible.Value; } }

        public bool IsLostOnDisk { get { return isLostOnDisk.Value; } }

        public RepositoryViewType VisibleView { get { return visibleView.Value; } }

        public IRepositoryModel Model { get; private set; }

        public IGitClient GitClient { get; private set; }

        public ICommittedFileForklift CommittedFilesFetcher { get; private set; }

        public IAvatarProvider AvatarProvider { get; private set; }

        public IInlineTextProvider InlineTextProvider { get; private set; }

        public IBranchSynchronizer Sync { get; private set; }

        /// <summary>
        /// Settable with change notification, so bindings such as WhenAny on NewCommit.IsCommitting
        /// follow a replaced form.
        /// </summary>
        public INewCommitViewModel NewCommit
        {
            get { return newCommit; }
            set { this.RaiseAndSetIfChanged(ref newCommit, value); }
        }

        public IPullRequestViewModel PullRequest { get; private set; }

        public IPublishToHostPopupViewModel PublishToHost { get; private set; }

        public ICreateBranchPopupViewModel CreateBranch { get; private set; }

        public IBranchesViewModel Branches { get; private set; }

        public ComparisonGraphViewModel ComparisonGraph { get; private set; }

        /// <summary>
        /// Set by the show and hide tooltip commands; null means no tooltip.
        /// </summary>
        public CommitToolTipViewModel CommitToolTip
        {
            get { return commitToolTip; }
            private set { this.RaiseAndSetIfChanged(ref commitToolTip, value); }
        }

        public IBranchSelectionViewModel BaseBranchSelector { get; private set; }

        public IBranchSelectionViewModel BranchSelector { get; private set; }

        public IBranchViewModel BaseBranch { get { return baseBranch.Value; } }

        public IHistoryViewModel History { get; private set; }

        public RepositoryOptionsMenu OptionsMenu { get; private set; }

        public HeadViewModel Head { get { return head.Value; } }

        public IReactiveCommand<Unit> BrowseToPullRequest { get; private set; }

        public ITutorialViewModel Tutorial { get; private set; }

        /// <summary>
        /// When this turns true, the tutorial treats the step of opening the pull request form as
        /// done.
        /// </summary>
        public bool CreatePrVisible
        {
            get { return createPrVisible; }
            set { this.RaiseAndSetIfChanged(ref createPrVisible, value); }
        }

        public bool IsPopupVisible { get { return isPopupVisible.Value; } }

        public ReactiveCommand<object> HidePopups { get; private set; }

        public ReactiveCommand<Unit> Refresh { get; private set; }

        public bool IsSourceListCollapsed
        {
            get { return isSourceListCollapsed; }
            set { this.RaiseAndSetIfChanged(ref isSourceListCollapsed, value); }
        }

        public ReactiveCommand<object> ShowSourceList { get; private set; }

        public ReactiveCommand<Unit> ShowMergeFailed { get; private set; }

        public ReactiveCommand<Unit> BackgroundRefresh { get; private set; }

        public IOpenInExistingProgramViewModel OpenInExternalProgram { get; private set; }

        /// <summary>
        /// Reads HEAD again, and with it the graph.
        /// </summary>
        public IObservable<Unit> RefreshHead()
        {
            // ObserveOn puts the graphRefresh push on the UI thread, which then rebuilds the graph
            // from the HEAD just read.
            return Model.RefreshHead()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(_ => graphRefresh.OnNext(Unit.Default))
                .AsCompletion();
        }

        public IObservable<Unit> RefreshHeadAndBranches()
        {
            // The three branch lists are read in parallel, and only after HEAD has been read
            // again.
            return RefreshHead()
                .ContinueAfter(() => Observable.Merge(
                    Branches.RefreshBranches(),
                    BranchSelector.RefreshBranches.ExecuteAsync(),
                    BaseBranchSelector.RefreshBranches.ExecuteAsync()))
                .AsCompletion();
        }

        /// <summary>
        /// Opens the repository settings (remote, ignored files, attributes, Git LFS) over the
        /// window; once they are saved, the repository is read again.
        /// </summary>
        public void ShowSettings()
        {
            // Take(1) means only the first save triggers a refresh, and the subscription ends
            // after it.
            var settings = new RepositoryOptionsViewModel(this, browser, appContext.Get<IDefaultGitConfigurationProvider>());
            settings.SettingsSaved
                .Take(1)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => Refresh.TryExecute());
            shell.ShowModalView(settings);
        }

        IObservable<Unit> RefreshImpl()
        {
            // The working directory and the open pull requests are read after HEAD and the
            // branches.
            return RefreshHeadAndBranches()
                .ContinueAfter(() => Observable.Merge(
                    NewCommit.RefreshWorkingDirectory(),
                    PullRequest.RefreshOpenPullRequests()))
                .AsCompletion();
        }

        IObservable<Unit> Checkout(IBranchModel branch)
        {
            log.Info(CultureInfo.InvariantCulture, "Checking out branch '{0}'", branch.CanonicalName);
            // After the checkout, the working directory is read again on the UI thread so the
            // changes list matches the new branch.
            return Model.Checkout(branch)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ContinueAfter(() => NewCommit.RefreshWorkingDirectory())
                .CatchMissingRepositoryAndThrowUserError();
        }

        IObservable<Unit> SyncFromGraph(Rect buttonRect)
        {
            // SyncFromGraph has three cases. A repository that can be published opens the popup at
            // the button's rectangle. A sync that can't run does nothing. Otherwise the branch is
            // synced.
            if (PublishToHost.CanPublishToRemote)
            {
                PublishToHost.Location = buttonRect;
                PublishToHost.IsPopupVisible = true;
                return Observable.Return(Unit.Default);
            }
            if (!Sync.Synchronize.CanExecute(null))
                return Observable.Return(Unit.Default);

            var synchronize = Sync.Synchronize.ExecuteAsync().PublishAsync();
            // ShowSyncing receives the sync sequence for the animation, and the same sequence is
            // returned after it.
            return ComparisonGraph.ShowSyncing.ExecuteAsync(synchronize).ContinueAfter(() => synchronize);
        }

        /// <summary>
        /// Merges the base branch into the current one; a merge that stops on conflicts is shown in
        /// the changes list.
        /// </summary>
        IObservable<Unit> UpdateFromBase()
        {
            var baseBranchModel = BaseBranchSelector.SelectedBranch;
            // With no base branch chosen there is nothing to merge.
            if (baseBranchModel == null)
                return Observable.Return(Unit.Default);

            // MergeBranch takes the older branch model, so one is built from the chosen branch's
            // name and canonical name.
            var mergeBase = new OldBranchModel(this) { Name = baseBranchModel.Name, CanonicalName = baseBranchModel.CanonicalName };
            return GitClient.MergeBranch(Model, mergeBase)
                .ContinueAfter(RefreshHead)
                .Catch<Unit, Exception>(ex => StandardUserErrors.ShowUserThatSyncFailed(ex)
                    .ContinueAfter(() => ShowMergeFailed.ExecuteAsync()));
        }

        /// <summary>
        /// After a sync, update or revert that stopped on conflicts: the changes list shows the
        /// conflicted files and the commit form gets the merge's message.
        /// </summary>
        IObservable<Unit> ShowMergeFailedImpl()
        {
            // Selecting the uncommitted changes switches VisibleView to Changes before any reading
            // starts.
            ComparisonGraph.SelectInGraph(GraphSelection.UncommittedChanges());
            return RefreshHead()
                .ContinueAfter(() => NewCommit.RefreshWorkingDirectory())
                .ContinueAfter(() => GitClient.IsMerging(Model))
                .Where(isMerging => isMerging)
                .SelectMany(_ => GitClient.GetMergeMessage(Model))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(message =>
                {
                    if (!string.IsNullOrWhiteSpace(message))
                        NewCommit.ConcatCommitMessages(new CommitMessage(message));
                })
                .AsCompletion();
        }

        /// <summary>
        /// The graph's "view branch" button shows the current branch's history.
        /// </summary>
        IObservable<Unit> ViewBranch(double left, double top, double width, double height)
        {
            // The button's coordinates are not used. Defer reads the current graph at subscription
            // time, and nothing happens before a graph exists.
            return Observable.Defer(() =>
            {
                var graph = ComparisonGraph.ComparisonGraph;
                if (graph != null)
                    ComparisonGraph.SelectInGraph(graph.SelectionWithCurrentBranch());
                return Observable.Return(Unit.Default);
            });
        }

        IObservable<Unit> ShowCommitToolTip(object parameter)
        {
            // The parameter must be a Tuple of SHA and anchor point; any other type throws, and
            // the command's handler logs it. A null SHA shows nothing.
            var shaAndAnchor = (Tuple<string, Point>)parameter;
            if (shaAndAnchor.Item1 == null)
                return Observable.Return(Unit.Default);

            // Take(1) uses only the first commit returned.
            return commitFetcher.GetCommitWithSha(Model, new Sha(shaAndAnchor.Item1))
                .Take(1)
                .Do(commit => CommitToolTip = new CommitToolTipViewModel(commit, shaAndAnchor.Item2))
                .AsCompletion();
        }

        IObservable<IGraph> BuildGraph()
        {
            return Observable.Defer(() =>
            {
                // No graph is built while HEAD is unknown, the clone is incomplete, or the
                // repository is lost on disk; the sequence just completes empty.
                var headModel = Model.Head;
                if (headModel == null || Model.IsCloning || !Model.HasLocal || Model.IsLostOnDisk)
                    return Observable.Empty<IGraph>();

                // A detached HEAD or a HEAD with no branch gives no current branch name.
                var currentName = !headModel.IsDetached && headModel.Branch != null
                    ? headModel.Branch.Name
                    : null;
                var baseBranchModel = BaseBranchSelector.SelectedBranch;
                var baseName = baseBranchModel != null ? new RemoteAndBranchName(baseBranchModel.RemoteName, baseBranchModel.Name) : null;
                var hasPullRequest = PullRequest.NewPullRequest.PullRequest != null;

                var state = ComparisonGraphProducer.CreateGraphState(currentName, baseName, hasPullRequest);
                return Model.CreateConcurrentConnection(conn => state.Run(conn))
                    .Select(ComparisonGraphProducer.GetGraph);
            })
            .Catch<IGraph, Exception>(ex =>
            {
                log.Warn("Could not build the comparison graph", ex);
                return Observable.Empty<IGraph>();
            });
        }

        /// <summary>
        /// The next page of a branch's commits in the graph, from the parent of its last loaded
        /// commit back to where it branched off; the graph keeps them.
        /// </summary>
        IObservable<IEnumerable<ICommitModel>> GetCommits(IGraph graph, IBranch branch)
        {
            return Observable.Defer(() =>
            {
                var nextSha = branch.NextSha;
                // A branch with no next SHA has no more commits to load, so an empty page is
                // returned.
                if (nextSha == null)
                    return Observable.Return(Enumerable.Empty<ICommitModel>());

                // Includes commits from the next SHA and hides those reachable from the branch
                // point, if the branch has one.
                var filter = new CommitFilter { Include = nextSha, Hide = branch.BranchPointSha.Or(null) };
                return Model.CreateConcurrentConnection(conn => conn.FilterCommits(filter, commitsPerPage))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(commits =>
                    {
                        // Only a non-empty page is saved. The graph is extended from the one shown
                        // now and pushed through loadedGraphs.
                        var current = ComparisonGraph.ComparisonGraph;
                        if (current != null && commits.Count > 0)
                            loadedGraphs.OnNext(current.SaveCommits(graph, commits));
                    })
                    .Select(commits => (IEnumerable<ICommitModel>)commits);
            });
        }

        /// <summary>
        /// "Load earlier" in the history: the next page of the branch that the history shows.
        /// </summary>
        IObservable<Unit> LoadMoreCommits()
        {
            return Observable.Defer(() =>
            {
                var graph = ComparisonGraph.ComparisonGraph;
                var selection = ComparisonGraph.Selection;
                if (graph == null)
                    return Observable.Return(Unit.Default);

                // Uses the selected branch's name when the selection has one, otherwise the
                // graph's current branch; without a graph or a matching branch nothing is loaded.
                var branchName = selection != null
                    ? selection.Branch.Select(b => b.Name).Or(null)
                    : null;
                var branch = (branchName != null ? graph.BranchWithName(branchName) : graph.CurrentBranch).Or(null);
                if (branch == null)
                    return Observable.Return(Unit.Default);

                return GetCommits(graph, branch)
                    .Do(_ =>
                    {
                        // The history follows the graph's selection, so the branch is selected
                        // again with its longer list of commits.
                        var updated = ComparisonGraph.ComparisonGraph;
                        // Reselects the branch in the extended graph only when a new graph was
                        // produced, which happens only when the page was non-empty.
                        if (updated != null && updated != graph)
                            ComparisonGraph.SelectInGraph(updated.SelectionWithBranch(branch.Name));
                    })
                    .AsCompletion();
            });
        }
    }
}
