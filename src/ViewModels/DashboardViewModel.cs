/*
 * Drives the main dashboard. It resolves its collaborators from the app context, turns the source
 * list's selected repository into a repository view model and view, and derives the dashboard's
 * visibility flags from those and from the loading and popup state. A selection flows from the
 * source list through GetOrCreateRepositoryCacheEntry, which builds or reuses a cached view model
 * and view for each repository model, and then into the CurrentRepository properties. At
 * construction it runs a fixed startup sequence: load tracked repositories, log in to hosts from
 * cached credentials, possibly show the login view, refresh hosts, set the initial selection, and
 * handle a clone request from the launch command. Every clone request, whether from the message
 * bus, the launch command or CloneAgain, goes through CloneRepository, which merges the repository
 * into the tracked list, selects it, clones with a login retry and opens a requested file.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using GitHub.Api;
using GitHub.Cache;
using GitHub.Extensions;
using GitHub.Extensions.Caliburn;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.Models;
using GitHub.Models.Repositories;
using GitHub.Primitives;
using GitHub.Views;
using Octokit;
using ReactiveUI;
using ReactiveUI.Legacy;
using ReactiveUI.Xaml;
using GitHub.UI;

namespace GitHub.ViewModels
{
    /// <summary>
    /// Exported both as the dashboard and as the repository selection, with a shared creation
    /// policy so one instance per container backs both contracts.
    /// </summary>
    [Export(typeof(IDashboardViewModel))]
    [Export(typeof(IRepositoryViewModelSelection))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DashboardViewModel : ReactiveConductor<IScreen>, IHandle<ApplicationActivatedEvent>, IDashboardViewModel, IRepositoryViewModelSelection
    {
        /// <summary>
        /// Apart from appContext and shell, these are all resolved from appContext in the
        /// constructor.
        /// </summary>
        readonly IPresentationLocator presentationLocator;
        readonly IAppContext appContext;
        readonly IShellViewModel shell;
        readonly ITrackedRepositories trackedRepositories;
        readonly ILoginCache loginCache;
        readonly IRepositoryHosts repositoryHosts;
        readonly IRepositoryModelFactory repositoryModelFactory;
        readonly IRepositoryViewModelFactory repositoryViewModelFactory;
        readonly IWindows windowsBridge;
        readonly IUserSettingsModel userSettings;

        /// <summary>
        /// Signals application activation to each repository view model. It is handed to every view
        /// model the factory creates, and replaying the latest value lets a view model that
        /// subscribes after an activation still receive it.
        /// </summary>
        readonly ReplaySubject<Unit> appBecameActiveSubject = new ReplaySubject<Unit>(1);
        ISourceListViewModel sourceListViewModel;
        /// <summary>
        /// Keyed by repository model. Each value is the observable that builds that repository's
        /// view model and view, so selecting the same model again reuses it. An entry is removed
        /// when its tracked repository is removed.
        /// </summary>
        readonly ConcurrentDictionary<IRepositoryModel, IObservable<RepositoryCacheEntry>> repositoryCache =
            new ConcurrentDictionary<IRepositoryModel, IObservable<RepositoryCacheEntry>>();

        /// <summary>
        /// The read-only properties backed by these helpers are computed by the observable
        /// pipelines set up in the constructor and have only getters.
        /// </summary>
        readonly ObservableAsPropertyHelper<IRepositoryViewModel> currentRepositoryViewModel;
        readonly ObservableAsPropertyHelper<RepositoryView> currentRepositoryView;
        IAddOrCreatePopupViewModel addOrCreatePopupViewModel;
        readonly ObservableAsPropertyHelper<ICloneProgressViewModel> currentRepositoryCloneProgressViewModel;

        OptionsMenu optionsMenuViewModel;
        IRepositoryNotFoundViewModel repositoryNotFoundViewModel;
        readonly ObservableAsPropertyHelper<bool> showOptionsButton;
        readonly ObservableAsPropertyHelper<bool> isPopupVisible;
        readonly ObservableAsPropertyHelper<bool> showRepositoryView;
        readonly ObservableAsPropertyHelper<bool> showNoRepositorySelectedView;
        IDropRepositoryViewModel dropRepositoryViewModel;
        readonly ObservableAsPropertyHelper<bool> showRepositoryNotFoundView;
        readonly ObservableAsPropertyHelper<bool> showHasNoRepositoriesView;
        readonly ObservableAsPropertyHelper<bool> showCloneProgressView;
        bool isLoadingRepositories;
        readonly ObservableAsPropertyHelper<bool> isAnimationRunning;

        bool isSourceListCollapsed;
        double sourceColumnWidth;
        readonly IMessageBus messageBus;
        /// <summary>
        /// Holds the replay subject, the cache bindings for column width and collapse state, and
        /// the selected-repository cache binding, all released by Dispose.
        /// </summary>
        readonly CompositeDisposable disposables = new CompositeDisposable();
        bool isDisposed;

        static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public ISourceListViewModel SourceListViewModel
        {
            get { return sourceListViewModel; }
            private set { this.RaiseAndSetIfChanged(ref sourceListViewModel, value); }
        }

        /// <summary>
        /// Null while no repository is selected, while its view model is being created, or when
        /// creation yields no view model.
        /// </summary>
        public IRepositoryViewModel CurrentRepositoryViewModel
        {
            get { return currentRepositoryViewModel.Value; }
        }

        public RepositoryView CurrentRepositoryView
        {
            get { return currentRepositoryView.Value; }
        }

        public IAddOrCreatePopupViewModel AddOrCreatePopupViewModel
        {
            get { return addOrCreatePopupViewModel; }
            private set { this.RaiseAndSetIfChanged(ref addOrCreatePopupViewModel, value); }
        }

        public ICloneProgressViewModel CurrentRepositoryCloneProgressViewModel
        {
            get { return currentRepositoryCloneProgressViewModel.Value; }
        }

        public OptionsMenu OptionsMenuViewModel
        {
            get { return optionsMenuViewModel; }
            private set { this.RaiseAndSetIfChanged(ref optionsMenuViewModel, value); }
        }

        public IDropRepositoryViewModel DropRepositoryViewModel
        {
            get { return dropRepositoryViewModel; }
            private set { this.RaiseAndSetIfChanged(ref dropRepositoryViewModel, value); }
        }

        public IRepositoryNotFoundViewModel RepositoryNotFoundViewModel
        {
            get { return repositoryNotFoundViewModel; }
            // Unlike the other panes, this one has a public setter. The constructor pushes the
            // current repository model into it only when it is not null.
            set { this.RaiseAndSetIfChanged(ref repositoryNotFoundViewModel, value); }
        }

        public bool ShowOptionsButton
        {
            get { return showOptionsButton.Value; }
        }

        public bool IsPopupVisible
        {
            get { return isPopupVisible.Value; }
        }

        public bool ShowRepositoryView
        {
            get { return showRepositoryView.Value; }
        }

        public bool ShowNoRepositorySelectedView
        {
            get { return showNoRepositorySelectedView.Value; }
        }

        public bool ShowRepositoryNotFoundView
        {
            get { return showRepositoryNotFoundView.Value; }
        }

        public bool ShowNoRepositoryAvailableView
        {
            get { return showHasNoRepositoriesView.Value; }
        }

        public bool ShowCloneProgressView
        {
            get { return showCloneProgressView.Value; }
        }

        public bool IsLoadingRepositories
        {
            get { return isLoadingRepositories; }
            private set { this.RaiseAndSetIfChanged(ref isLoadingRepositories, value); }
        }

        public bool IsAnimationRunning
        {
            get { return isAnimationRunning.Value; }
        }

        public bool IsSourceListCollapsed
        {
            get { return isSourceListCollapsed; }
            set { this.RaiseAndSetIfChanged(ref isSourceListCollapsed, value); }
        }

        public double SourceColumnWidth
        {
            get { return sourceColumnWidth; }
            set { this.RaiseAndSetIfChanged(ref sourceColumnWidth, value); }
        }

        /// <summary>
        /// Hides the add/create popup, the options menu and the current repository's popups
        /// together. It also runs before a clone request is handled.
        /// </summary>
        public ReactiveCommand<object> HidePopups { get; private set; }

        [ImportingConstructor]
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "I am!")]
        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        public DashboardViewModel(
            IAppContext appContext,
            IShellViewModel shell)
        {
            // Both arguments are required because every other collaborator is resolved through
            // appContext, and the shell is used by the options menu and the clone progress view
            // models.
            Ensure.ArgumentNotNull(appContext, "appContext");
            Ensure.ArgumentNotNull(shell, "shell");

            // The subject is created in the field initializer, so registering it here lets Dispose
            // release it.
            disposables.Add(appBecameActiveSubject);

            this.appContext = appContext;
            this.shell = shell;
            messageBus = appContext.Get<IMessageBus>();
            presentationLocator = appContext.Get<IPresentationLocator>();

            SourceListViewModel = appContext.Get<ISourceListViewModel>();
            DropRepositoryViewModel = appContext.Get<IDropRepositoryViewModel>();
            RepositoryNotFoundViewModel = appContext.Get<IRepositoryNotFoundViewModel>();

            trackedRepositories = appContext.Get<ITrackedRepositories>();
            loginCache = appContext.Get<ILoginCache>();
            repositoryHosts = appContext.Get<IRepositoryHosts>();
            repositoryModelFactory = appContext.Get<IRepositoryModelFactory>();
            repositoryViewModelFactory = appContext.Get<IRepositoryViewModelFactory>();
            AddOrCreatePopupViewModel = appContext.Get<IAddOrCreatePopupViewModel>();
            windowsBridge = appContext.Get<IWindows>();
            userSettings = appContext.Get<IUserSettingsModel>();

            OptionsMenuViewModel = new OptionsMenu(shell);

            // Must be set before the pipelines below, which call StartAutomaticFetching on it
            // whenever a repository view model appears.
            BackgroundFetcher = appContext.Get<IBackgroundFetcher>();

            // Each selection change moves to the task pool and is mapped to its cache entry
            // observable. Switch drops results from a previous selection, so a slow build cannot
            // overwrite a newer one. Publish with RefCount shares one subscription between the
            // view model property and the view property.
            var currentRepositoryCacheEntry = this.WhenAny(x => x.SourceListViewModel.SelectedRepository, x => x.Value)
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Select(GetOrCreateRepositoryCacheEntry)
                .Switch()
                .Publish()
                .RefCount();

            // A null entry, from an empty selection or a creation that produced no view model,
            // becomes a null view model, which clears the dashboard.
            var currentRepository = currentRepositoryCacheEntry
                .Select(x => (x != null) ? x.ViewModel : null);

            currentRepositoryViewModel = currentRepository.ToProperty(this, x => x.CurrentRepositoryViewModel, null);

            // Only non-null view models feed the three per-repository pipelines below, and they
            // share this one subscription.
            var currentRepositoryWhenCreated = currentRepository
                .WhereNotNull()
                .Publish()
                .RefCount();

            // Show the source list when the current repository asks for it
            currentRepositoryWhenCreated
                .Select(x => x.ShowSourceList)
                .Switch()
                .Subscribe(_ =>
                {
                    // Switch follows only the current view model's ShowSourceList signal, so a
                    // previously selected repository can no longer expand the list.
                    IsSourceListCollapsed = false;
                });

            // Refresh the selection if not cloning and a valid on disk repo
            // This is to handle the case when the current selected repository is deleted, permissions change etc
            currentRepositoryWhenCreated
                .Select(viewModel =>
                    viewModel.WhenAny(
                        x => x.Model.IsCloning,
                        y => y.Model.IsLostOnDisk,
                        (isCloning, isLostOnDisk) => !isCloning.Value && !isLostOnDisk.Value
                    ).Select(onDiskAndNotCloning => onDiskAndNotCloning ? viewModel : null)
                )
                .Switch()
                .WhereNotNull()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(vm => vm.Refresh.CanExecute(null)
                    ? vm.Refresh.ExecuteAsync().Catch<Unit, Exception>(ex =>
                    {
                        // The refresh runs on the main thread only when the repository is neither
                        // cloning nor lost on disk. A failed refresh is logged and replaced with a
                        // unit, so the outer subscription keeps working for later selections.
                        log.Warn("Failed to perform refresh on repository selection", ex);
                        return Observable.Return(Unit.Default);
                    })
                    : Observable.Return(Unit.Default))
                .Switch()
                .Subscribe();

            // Starts automatic fetching for the current repository's model. Switch unsubscribes
            // from the previous repository's fetcher, and each value from the current fetcher
            // triggers a background refresh on its view model.
            currentRepositoryWhenCreated
                .Select(repository => BackgroundFetcher.StartAutomaticFetching(repository.Model).Select(_ => repository))
                .Switch()
                .Subscribe(repository => repository.BackgroundRefresh.TryExecute());

            // A null entry, or an entry whose view could not be located as a RepositoryView,
            // yields a null view.
            currentRepositoryView = currentRepositoryCacheEntry
                .Select(x => (x != null) ? x.View : null)
                .ToProperty(this, x => x.CurrentRepositoryView);

            // Pairs the selected model with its IsCloning value, or (null, false) when nothing is
            // selected. The clone progress view model below is created each time the pair reads
            // true, and Scan disposes the previous one as each new value arrives. For example,
            // true followed by false creates one view model and disposes it when null replaces it.
            var selectedRepositoryCloning = SourceListViewModel
                .WhenAny(x => x.SelectedRepository, x => x.Value)
                .Select(x => (x != null) ? x.WhenAny(r => r.IsCloning, r => Tuple.Create(x, r.Value)) : Observable.Return(Tuple.Create((IRepositoryModel)null, false)))
                .Switch();

            // Show the clone progress view if the current repository is cloning
            currentRepositoryCloneProgressViewModel = selectedRepositoryCloning.Select(x => x.Item2 ? new CloneProgressViewModel(x.Item1, shell) : null)
                .Scan(default(ICloneProgressViewModel), (prev, cur) => { using (prev) { return cur; } })
                .ToProperty(this, x => x.CurrentRepositoryCloneProgressViewModel);

            // Binding to Property changes

            showRepositoryView = this.WhenAny(x => x.CurrentRepositoryViewModel, x => x.Value != null)
                .ToProperty(this, x => x.ShowRepositoryView);

            // True only when the source list is empty and loading has finished, so an empty list
            // during startup does not show the empty state.
            showHasNoRepositoriesView = this.WhenAny(x => x.SourceListViewModel.Repositories.Count, x => x.IsLoadingRepositories,
                (a, b) => a.Value == 0 && !b.Value)
                .ToProperty(this, x => x.ShowNoRepositoryAvailableView, scheduler: RxApp.MainThreadScheduler);

            // True when repositories exist, loading has finished and no repository view model is
            // current. StartWith(false) makes the first value hidden.
            showNoRepositorySelectedView = this.WhenAny(
                    x => x.CurrentRepositoryViewModel,
                    x => x.SourceListViewModel.Repositories.Count,
                    x => x.IsLoadingRepositories,
                    (a, b, c) => a.Value == null && b.Value > 0 && !c.Value)
                .StartWith(false)
                .ToProperty(this, x => x.ShowNoRepositorySelectedView);

           // False while loading. Afterwards it tracks the current view model's
           // Model.IsLostOnDisk, and is false when no view model is current. The inner Switch
           // drops the flag of a view model that is no longer current.
           showRepositoryNotFoundView = this.WhenAny(x => x.IsLoadingRepositories, x => x.Value)
                .Select(isLoading => !isLoading 
                    ? this.WhenAny(x => x.CurrentRepositoryViewModel, x => x.Value)
                        .Select(current => current?.WhenAny(x => x.Model.IsLostOnDisk, x => x.Value) ?? Observable.Return(false))
                        .Switch() 
                    : Observable.Return(false))
                .Switch()
                .ToProperty(this, x => x.ShowRepositoryNotFoundView);

            // Shown whenever a clone progress view model exists.
            showCloneProgressView = this.WhenAny(x => x.CurrentRepositoryCloneProgressViewModel, x => x.Value != null)
                .ToProperty(this, x => x.ShowCloneProgressView);

            // The options button appears only when no repository view model is current.
            showOptionsButton = this.WhenAny(x => x.CurrentRepositoryViewModel, x => x.Value == null)
                .ToProperty(this, x => x.ShowOptionsButton);

            var sharedCache = appContext.Get<ISharedCache>();

            // Restores the column width and collapsed state from the shared cache, with defaults
            // of 210 and false. The subscriptions are kept in disposables so they end on Dispose.
            disposables.Add(sharedCache.RestoreAndBindPropertyToCache(this, vm => vm.SourceColumnWidth, 210d).Subscribe());
            disposables.Add(sharedCache.RestoreAndBindPropertyToCache(this, vm => vm.IsSourceListCollapsed, false).Subscribe());

            // Once the clone progress view is shown, the drop target stops anticipating a drop.
            this.WhenAny(x => x.ShowCloneProgressView, x => x.Value)
                .Where(x => x)
                .Subscribe(_ => this.DropRepositoryViewModel.IsAnticipatingDrop = false);

            // True while either the add/create popup or the options menu popup is showing.
            // ProcessKeyboardShortcuts ignores keys while it is true.
            isPopupVisible = this.WhenAny(
                x => x.AddOrCreatePopupViewModel.IsShowing,
                x => x.OptionsMenuViewModel.IsPopupVisible,
                (x, y) => x.Value || y.Value)
                .ToProperty(this, x => x.IsPopupVisible);

            // Commands
            HidePopups = ReactiveCommand.Create();
            HidePopups.Subscribe(x =>
            {
                // The repository's own popups are hidden only when a view model is current,
                // because CurrentRepositoryViewModel is null otherwise.
                AddOrCreatePopupViewModel.HideCommand.Execute(null);
                OptionsMenuViewModel.HideMenuCommand.Execute(null);

                if (CurrentRepositoryViewModel != null)
                {
                    CurrentRepositoryViewModel.HidePopups.Execute(null);
                }
            });

            // Logout
            repositoryHosts.WhenAny(
                x => x.GitHubHost.IsLoggedIn,
                x => new { IsLoggedIn = x.Value, Host = repositoryHosts.GitHubHost })
                .Merge(repositoryHosts.WhenAny(
                    x => x.EnterpriseHost.IsLoggedIn,
                    x => new { IsLoggedIn = x.Value, Host = repositoryHosts.EnterpriseHost }))
                .Skip(2)
                .Where(x => !x.IsLoggedIn)
                .Subscribe(x => OnLoggedOut(x.Host));

            // Tracks the current model, which is null when no view model is current. The not-found
            // pane is given this model, so it refers to the selected repository.
            var currentRepositoryInfo = this.WhenAny(x => x.CurrentRepositoryViewModel, x => x.Value)
                .Select(x => x == null ? null : x.Model);

            // Show/hide MissingRepositoryView if a repository goes missing
            currentRepositoryInfo
                .Where(_ => RepositoryNotFoundViewModel != null)
                .Subscribe(x => RepositoryNotFoundViewModel.Repository = x);

            // Registers this instance for application events, which delivers
            // ApplicationActivatedEvent to Handle.
            appContext.Events.Subscribe(this);

            // Every key event from the bus is checked by ProcessKeyboardShortcuts.
            messageBus.Listen<KeyEventArgs>()
                .Subscribe(ProcessKeyboardShortcuts);

            // A non-empty string sent under the RepositoryToClone contract is cast to a clone URL
            // and cloned. SelectMany lets several such requests run at once.
            messageBus.Listen<string>("RepositoryToClone")
                .Where(x => !string.IsNullOrEmpty(x))
                .SelectMany(x => SelectPathAndCloneRepo((UriString)x))
                .Subscribe();

            // Starts the startup sequence as soon as the instance is built.
            DoInitialLoad().Subscribe();

            // When a tracked repository is removed, a tutorial repository first ends its tutorial
            // sequence. The cache entry is then dropped, so a later re-add builds a fresh view
            // model and view.
            trackedRepositories.OnRepositoryRemoved
                .SelectMany(removedRepo =>
                {
                    if (removedRepo.IsTutorial)
                    {
                        return appContext.Get<ITutorialSequence>().End(removedRepo)
                             .ContinueAfter(() => Observable.Return(removedRepo));
                    }

                    return Observable.Return(removedRepo);
                })
                .Subscribe(x =>
                {
                    IObservable<RepositoryCacheEntry> unused;
                    // TryRemove does nothing for models that were never cached, for example ones
                    // that were never selected.
                    repositoryCache.TryRemove(x, out unused);
                });

            // True only when there are no repositories, loading has finished and the add/create
            // popup is not showing.
            var shouldAnimate = this.WhenAny(
                    x => x.SourceListViewModel.Repositories.Count, x => x.IsLoadingRepositories, x => x.AddOrCreatePopupViewModel.IsShowing,
                    (count, loading, isPopupShowing) => count.Value == 0 && !loading.Value && !isPopupShowing.Value);

            // CombineLatest waits until both sources have produced a value. It then stops the
            // animation whenever the shell shows a modal item.
            isAnimationRunning = shouldAnimate
                .CombineLatest(
                    shell.WhenAny(x => x.ModalItemShowing, x => x.Value),
                    (isRunning, modalShowing) => isRunning && !modalShowing)
                .ToProperty(this, x => x.IsAnimationRunning);

            // Every MissingRepositoryUserError is answered with CancelOperation by this handler.
            // CreateRepositoryViewModel raises one for a repository that is lost on disk.
            UserError.RegisterHandler<MissingRepositoryUserError>(_ => Observable.Return(RecoveryOptionResult.CancelOperation));
        }

        public IBackgroundFetcher BackgroundFetcher { get; private set; }

        /// <summary>
        /// Runs the startup steps strictly in order: each step is deferred, so Concat starts a step
        /// only after the previous one completes. IsLoadingRepositories is set here and cleared as
        /// soon as the tracked repositories load. It is cleared again in Finally, in case the
        /// sequence never reaches that point. An InvalidOperationException ends the sequence
        /// silently; other exceptions are not caught here.
        /// </summary>
        private IObservable<Unit> DoInitialLoad()
        {
            IsLoadingRepositories = true;
            var load = new[]
            {
                    Observable.Defer(LoadTrackedRepositories)
                        .Do(_ => { IsLoadingRepositories = false; }),
                    Observable.Defer(LogInToHosts),
                    Observable.Defer(ShowLoginViewIfHasntRunWelcomeWizard),
                    Observable.Defer(RefreshLoggedInHosts),
                    Observable.Defer(SetupInitialSelectedRepository),
                    Observable.Defer(HandleRepositoryToCloneRequestFromWebsite).SelectUnit()
            }.Concat().AsCompletion();

            return load.Catch<Unit, InvalidOperationException>(e => Observable.Empty<Unit>()).Finally(() => { IsLoadingRepositories = false; });
        }

        /// <summary>
        /// Reloads tracked repositories from the cache. A failure caught by CatchNonCritical is
        /// logged and shown as a user error, and the dialog's result becomes a unit, so the startup
        /// sequence continues instead of ending.
        /// </summary>
        private IObservable<Unit> LoadTrackedRepositories()
        {
            return Observable.Defer(() => trackedRepositories.ReloadFromCache())
                .CatchNonCritical<Unit>(
                e =>
                    {
                        log.Error("Failed to load repositories from the cache.", e);
                        return StandardUserErrors.ShowUserErrorMessage(e, ErrorType.RepositoryCacheLoadFailed).SelectUnit();
                    });
        }

        /// <summary>
        /// Logs in to both hosts concurrently from cached credentials. An error is logged on the
        /// main thread and is still passed on.
        /// </summary>
        private IObservable<Unit> LogInToHosts()
        {
            return Observable.Defer(() =>
            {
                var githubHost = repositoryHosts.GitHubHost;
                var enterpriseHost = repositoryHosts.EnterpriseHost;
                var githubHostLogin = LogIn(githubHost);
                var enterpriseHostLogin = LogIn(enterpriseHost);

                return Observable.Merge(githubHostLogin, enterpriseHostLogin)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(x => { }, ex => log.Error("Failed to login from cache.", ex))
                    .AsCompletion();
            });
        }

        /// <summary>
        /// Because this step is deferred, the welcome-wizard check runs only when the sequence
        /// reaches it. It returns an empty sequence, so the next step starts at once.
        /// </summary>
        private IObservable<Unit> ShowLoginViewIfHasntRunWelcomeWizard()
        {
            if (!userSettings.HasRunWelcomeWizard)
            {
                shell.ShowLoginView();
            }
            return Observable.Empty<Unit>();
        }

        /// <summary>
        /// Returns false when no login is cached for the host's address. Otherwise it tries
        /// LogInFromCache, where an exception becomes CredentialFailure. A non-success result falls
        /// back to LogIn with the cached user name and password. An exception from that attempt
        /// also becomes CredentialFailure, so the sequence yields IsSuccess of the final result
        /// instead of failing.
        /// </summary>
        private IObservable<bool> LogIn(IRepositoryHost host)
        {
            return loginCache.GetLoginAsync(host.Address).SelectMany(loginInfo =>
            {
                return loginInfo == null
                    ? Observable.Return(false)
                    : host.LogInFromCache()
                        .Catch<AuthenticationResult, Exception>(
                            _ => Observable.Return(AuthenticationResult.CredentialFailure))
                        .SelectMany(result => result.IsSuccess()
                            ? Observable.Return(result)
                            : host.LogIn(loginInfo.UserName, loginInfo.Password))
                        .Catch<AuthenticationResult, Exception>(
                            _ => Observable.Return(AuthenticationResult.CredentialFailure))
                        .Select(result => result.IsSuccess());
            });
        }

        /// <summary>
        /// Refreshes only the hosts that are logged in when this step runs. If neither is logged
        /// in, the merge of no sequences completes at once.
        /// </summary>
        private IObservable<Unit> RefreshLoggedInHosts()
        {
            var consideredHosts = new[]
            {
                    repositoryHosts.GitHubHost,
                    repositoryHosts.EnterpriseHost
            };

            return consideredHosts.Where(x => x.IsLoggedIn)
                .Select(x => x.Refresh(h => Observable.Return(Unit.Default)))
                .Merge()
                .AsCompletion();
        }

        /// <summary>
        /// A null model yields a single null entry, which clears the current view model and view.
        /// Otherwise, because of Defer, the creation observable is looked up or added under the
        /// model only when subscribed. The factory creates the view model, moves to the main
        /// thread, locates the matching view and sets its DataContext. A null view model yields a
        /// null entry, and a located view that is not a RepositoryView stays null.
        /// </summary>
        IObservable<RepositoryCacheEntry> GetOrCreateRepositoryCacheEntry(IRepositoryModel model)
        {
            if (model == null)
                return Observable.Return<RepositoryCacheEntry>(null);

            log.Info(CultureInfo.InvariantCulture, "Selected repository '{0}'", model.NameWithOwner);

            return Observable.Defer(() => repositoryCache.GetOrAdd(model, a =>
            {
                var vm = CreateRepositoryViewModel(model);
                return vm
                .Benchmark(log, "Create RepositoryViewModel for location {0}", a.LocalWorkingDirectory)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(viewModel =>
                {
                    if (viewModel == null)
                        return null;

                    var view = presentationLocator.LocateViewForModel(viewModel) as RepositoryView;
                    if (view != null)
                    {
                        view.DataContext = viewModel;
                    }
                    return new RepositoryCacheEntry(viewModel, view);
                })
                .PublishAsync();
            }));
        }

        /// <summary>
        /// Creates the view model for a repository.
        /// </summary>
        /// <param name="repo">A valid <see cref="IRepositoryModel"/>.</param>
        /// <returns>An observable of the <see cref="IRepositoryViewModel"/>.</returns>
        internal IObservable<IRepositoryViewModel> CreateRepositoryViewModel(IRepositoryModel repo)
        {
            if (repo == null)
                return Observable.Return<IRepositoryViewModel>(null);

            var commitFetcher = appContext.Get<ICommitFetcher>();
            var branchFetcher = appContext.Get<IBranchFetcher>();

            // For a local repository that is not cloning, two sequences race and Take(1) keeps the
            // first value. One is a corruption check that emits only when it finds an exception;
            // the other is the proxy fix-up followed by normal creation. A missing repository is
            // flagged lost, raises a user error and still yields a view model; any other
            // corruption shows an error and yields null.
            if (repo.HasLocal && !repo.IsCloning)
            {
                var errorCreatingViewModel = repo.CheckForCorruption()
                    .WhereNotNull()
                    .Select(ex =>
                    {
                        var lostRepo = ex as MissingRepositoryException;
                        if (lostRepo != null)
                        {
                            // This repo was lost on disk. Flag it and return a "Lost" version of this VM.
                            repo.IsLostOnDisk = true;

                            var lostRepository = repositoryViewModelFactory.CreateInstance(
                                repo,
                                commitFetcher,
                                branchFetcher,
                                appBecameActiveSubject);

                            log.Warn(CultureInfo.InvariantCulture, "Repository '{0}' is missing from disk - throwing a user error.", repo.Name);
                            return MissingRepositoryUserError.Throw(lostRepo).ContinueAfter(() => Observable.Return<IRepositoryViewModel>(lostRepository));
                        }

                        return StandardUserErrors.ShowUserErrorThatRequiresOpeningShellToDebug(ex, ErrorType.RepoCorrupted, repo)
                            .ContinueAfter(() => Observable.Return((IRepositoryViewModel)null));
                    })
                    .Switch();

                // Fix-up failures are logged and turned into a unit, so the view model is created
                // even when the fix-up fails or the repository is gone.
                var fixupProxy = repo.FixUpBadProxyConfig()
                    .Catch((MissingRepositoryException ex) =>
                    {
                        log.Warn("Could not fix bad proxy setting as the repository does not exist.");
                        return Observable.Return(Unit.Default);
                    })
                    .Catch((Exception ex) =>
                    {
                        log.Error("Could not fixup bad proxy setting.", ex);
                        return Observable.Return(Unit.Default);
                    });

                var createVM = fixupProxy
                    .SelectMany(_ =>
                    {
                        var viewModel = repositoryViewModelFactory.CreateInstance(
                            repo,
                            commitFetcher,
                            branchFetcher,
                            appBecameActiveSubject);
                        return Observable.Return(viewModel);
                    });

                return errorCreatingViewModel.Merge(createVM).Take(1);
            }

            // A repository without a local copy, or one still cloning, gets a view model straight
            // away with no checks.
            var vm2 = repositoryViewModelFactory.CreateInstance(
                repo,
                commitFetcher,
                branchFetcher,
                appBecameActiveSubject);
            return Observable.Return(vm2);
        }

        /// <summary>
        /// A cancelled folder dialog yields no path, so nothing is cloned and the sequence
        /// completes empty.
        /// </summary>
        public IObservable<IRepositoryModel> CloneAgain(IRepositoryModel repository)
        {
            return GetPathToClone(repository.CloneUrl)
                .SelectMany(path => CloneRepository(repository, path));
        }

        /// <summary>
        /// Deferred, so the dialog opens only on subscription, starting in the user's base
        /// repository directory. Cancelling gives an empty sequence instead of a null path.
        /// </summary>
        IObservable<string> GetPathToClone(UriString repoCloneUrl)
        {
            return Observable.Defer(() =>
            {
                var directory = userSettings.BaseRepositoryDirectory;
                var title = String.Format(CultureInfo.InvariantCulture, "Choose the directory you wish to clone '{0}' into", repoCloneUrl.RepositoryName);
                var result = windowsBridge.BrowseForDirectory(directory, title);

                if (!result.Success)
                    return Observable.Empty<string>();

                return Observable.Return(result.SelectedPath);
            });
        }

        /// <summary>
        /// Popups are hidden first. A repository that is already tracked is reused, and its target
        /// path is its working directory with its name trimmed from the end, with no dialog. A new
        /// repository asks for a folder, subscribed on the main thread because it opens a dialog.
        /// Any error is shown as a clone error and the sequence completes empty.
        /// </summary>
        public IObservable<IRepositoryModel> SelectPathAndCloneRepo(UriString repoCloneUrl)
        {
            Ensure.ArgumentNotNull(repoCloneUrl, "repoCloneUrl");

            log.Info(CultureInfo.InvariantCulture, "Received request to clone: '{0}'", repoCloneUrl);

            HidePopups.TryExecute();

            return CreateRepositoryModelForCloneUrl(repoCloneUrl)
                .SelectMany(model =>
                {
                    var existing = trackedRepositories.FindExistingRepositoryModel(model);
                    var repository = existing ?? model;
                    var path = existing == null
                        ? GetPathToClone(repoCloneUrl).SubscribeOn(RxApp.MainThreadScheduler)
                        : Observable.Return(existing.LocalWorkingDirectory.TrimEnd(existing.Name));
                    return path.Select(p => new { Repository = repository, Path = p });
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .SelectMany(x => CloneRepository(x.Repository, x.Path, repoCloneUrl.Branch, true, repoCloneUrl.RelativePathToOpen, repoCloneUrl.PullRequest))
                .Catch<IRepositoryModel, Exception>(ex =>
                {
                    StandardUserErrors.ShowCloneError(ex, ErrorType.ClonedFailed, repoCloneUrl.NameWithOwner, null);
                    return Observable.Empty<IRepositoryModel>();
                });
        }

        /// <summary>
        /// With no known host, or for a URL ending in .wiki.git or .wiki, the model is built from
        /// the URL alone, and a null name is logged. Otherwise the repository is fetched through
        /// the host's API. An AuthorizationException asks the user to log in; on success the whole
        /// lookup repeats, and on refusal the Where leaves the sequence empty. Other errors show a
        /// clone error and complete empty.
        /// </summary>
        IObservable<IRepositoryModel> CreateRepositoryModelForCloneUrl(UriString repoCloneUrl)
        {
            Ensure.ArgumentNotNull(repoCloneUrl, "repoCloneUrl");

            return Observable.Defer(() =>
            {
                var host = repositoryHosts.GetHostForUrl(repoCloneUrl);

                if (host == null || repoCloneUrl.ToString().EndsWith(".wiki.git", StringComparison.Ordinal) || repoCloneUrl.ToString().EndsWith(".wiki", StringComparison.Ordinal))
                {
                    var simpleRepository = repositoryModelFactory.CreateInstance(repoCloneUrl);
                    if (simpleRepository.Name == null)
                        log.Error(CultureInfo.InvariantCulture, "Error setting repo name from clone URL: '{0}'. Repo: '{1}'", repoCloneUrl, simpleRepository.LogInfo());
                    return Observable.Return(simpleRepository);
                }

                return host.ApiClient.GetRepository(repoCloneUrl)
                    .Select(repo => repositoryModelFactory.CreateInstance(repo, host))
                    .Catch<IRepositoryModel, AuthorizationException>(ex =>
                    {
                        var model = repositoryModelFactory.CreateInstance(repoCloneUrl);
                        model.UpdateRepositoryHost(host);
                        return repositoryHosts.LogInToRepository(model).Where(loggedIn => loggedIn).SelectMany(_ => CreateRepositoryModelForCloneUrl(repoCloneUrl));
                    })
                    .Catch<IRepositoryModel, Exception>(ex =>
                    {
                        StandardUserErrors.ShowCloneError(ex, ErrorType.ClonedFailed, repoCloneUrl.NameWithOwner, null);
                        return Observable.Empty<IRepositoryModel>();
                    });
            }).ObserveOn(RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Records whether the repository was tracked before merging. A new or lost repository is
        /// flagged as cloning, which drives the clone progress view; an existing one only stops
        /// drop anticipation. After the merge, the merged instance replaces the argument, so the
        /// error path works on the tracked copy.
        /// </summary>
        IObservable<IRepositoryModel> CloneRepository(IRepositoryModel repository, string cloneToDirectory, string branchToCheckOut = null, bool shouldOpenAfterCheckout = false, string relativePathToOpen = null, string pullRequest = null)
        {
            return Observable.Defer(() =>
            {
                var existing = trackedRepositories.FindExistingRepositoryModel(repository);
                if (existing == null || existing.IsLostOnDisk)
                    repository.IsCloning = true;
                else
                    DropRepositoryViewModel.IsAnticipatingDrop = false;
                // The steps run in this order: merge, select in the source list, clone with a
                // login retry, clear the lost and cloning flags, wait for the cache entry, then
                // open the requested file if asked. On any error the clone error is shown. A
                // repository that was not tracked before is removed again, while an existing one
                // only has its cloning flag cleared.
                return trackedRepositories.Merge(repository)
                    .Do(merged => { repository = merged; })
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(r => SourceListViewModel.SelectRepository(r))
                    .SelectMany(r => CloneWithCredentialRetry(r, cloneToDirectory, branchToCheckOut, pullRequest))
                    .Do(r =>
                    {
                        r.IsLostOnDisk = false;
                        r.IsCloning = false;
                    })
                    .SelectMany(r => GetOrCreateRepositoryCacheEntry(r).ContinueAfter(() => Observable.Return(r)))
                    .Do(r =>
                    {
                        if (shouldOpenAfterCheckout)
                            OpenRelativePath(r, relativePathToOpen);
                    })
                    .Catch<IRepositoryModel, Exception>(ex =>
                    {
                        // The display name falls back from the owner-qualified name to the name
                        // and then to the clone URL.
                        var name = repository.NameWithOwner ?? repository.Name ?? (string)repository.CloneUrl;
                        var directory = GetAttemptedCloneDirectory(repository, ex);
                        StandardUserErrors.ShowCloneError(ex, ErrorType.ClonedFailed, name, directory);

                        if (existing == null)
                        {
                            return trackedRepositories.Remove(repository)
                                .ContinueAfter(Observable.Empty<IRepositoryModel>);
                        }

                        repository.IsCloning = false;
                        return Observable.Empty<IRepositoryModel>();
                    });
            });
        }

        /// <summary>
        /// A bad HTTPS key error or an SSL certificate error prompts a login for the repository. A
        /// successful login retries the clone through this method, with the same handling, while a
        /// declined login rethrows the original exception.
        /// </summary>
        IObservable<IRepositoryModel> CloneWithCredentialRetry(IRepositoryModel repository, string cloneToDirectory, string branchToCheckOut, string pullRequest)
        {
            Func<Exception, IObservable<IRepositoryModel>> logInAndRetry = ex =>
            {
                return repositoryHosts.LogInToRepository(repository)
                    .SelectMany(loggedIn => loggedIn ? CloneWithCredentialRetry(repository, cloneToDirectory, branchToCheckOut, pullRequest) : Observable.Throw<IRepositoryModel>(ex));
            };

            return Observable.Defer(() =>
                repository.Clone(cloneToDirectory, branchToCheckOut, pullRequest)
                    .Select(_ => repository)
                    .Catch<IRepositoryModel, BadHTTPSKeyGitException>(logInAndRetry)
                    .Catch<IRepositoryModel, SslCertificateGitException>(logInAndRetry));
        }

        /// <summary>
        /// Prefers the working directory. For example, an empty working directory with a
        /// CloneException gives its CloneDirectory, and with any other exception the result is
        /// null.
        /// </summary>
        static string GetAttemptedCloneDirectory(IRepositoryModel repository, Exception exception)
        {
            var localPath = repository.LocalWorkingDirectory;
            if (string.IsNullOrEmpty(localPath))
            {
                var cloneEx = exception as CloneException;
                return cloneEx?.CloneDirectory;
            }

            return localPath;
        }

        /// <summary>
        /// Does nothing without a relative path or a working directory, or when the file does not
        /// exist. Any exception is logged instead of thrown, so a failed open never fails the clone
        /// sequence that calls this.
        /// </summary>
        void OpenRelativePath(IRepositoryModel repo, string relativePathToOpen)
        {
            if (string.IsNullOrWhiteSpace(relativePathToOpen))
                return;

            if (string.IsNullOrWhiteSpace(repo.LocalWorkingDirectory))
                return;

            var path = Path.Combine(repo.LocalWorkingDirectory, relativePathToOpen);

            try
            {
                var file = appContext.OperatingSystem.GetFile(path);
                if (!appContext.OperatingSystem.FileExists(file.FullName))
                    return; // If the file isn't there, there's nothing we can do.

                // We need to make sure that the file lies within the repository, for security reasons.
                var repoRoot = Path.GetFullPath(repo.LocalWorkingDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // The root ends in exactly one separator, so a sibling folder that shares the
                // prefix does not pass. For a root of C:\repo, C:\repo\a.txt is accepted and
                // C:\repo2\a.txt is rejected. The comparison ignores case, and it also rejects an
                // absolute relative path, which Path.Combine returns unchanged.
                if (!file.FullName.StartsWith(repoRoot, StringComparison.OrdinalIgnoreCase))
                    return;

                appContext.Get<IProcessStarter>().Start(file.FullName);
            }
            catch (Exception ex)
            {
                log.Error("Attempted to open file for editing but failed: " + path, ex);
            }
        }

        /// <summary>
        /// Keys are skipped when already handled, while a modal item or popup shows, or when main
        /// content is disabled. Modifiers must match exactly: Ctrl+N opens the create tab,
        /// Ctrl+Shift+N opens the browse tab, Ctrl+Alt+N does nothing, and Ctrl+F focuses the
        /// source list filter. Handled takes the value TryExecute returns.
        /// </summary>
        void ProcessKeyboardShortcuts(KeyEventArgs e)
        {
            if (e.Handled)
                return;

            if (shell.ModalItemShowing || IsPopupVisible || !shell.MainContentEnabled)
                return;

            switch (e.Key)
            {
                case Key.N:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                        e.Handled = AddOrCreatePopupViewModel.ShowWithCreateTabCommand.TryExecute();
                    else if (e.KeyboardDevice.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
                        e.Handled = AddOrCreatePopupViewModel.ShowWithBrowseTabCommand.TryExecute();
                    break;
                case Key.F:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                        e.Handled = SourceListViewModel.FocusFilterTextCommand.TryExecute();
                    break;
            }
        }

        /// <summary>
        /// Runs as the last startup step. When the launch command carries a URL to clone, the clone
        /// runs and the opened-URL count is incremented when the clone sequence signals. Otherwise
        /// a single unit is returned.
        /// </summary>
        IObservable<Unit> HandleRepositoryToCloneRequestFromWebsite()
        {
            return Observable.Defer(() =>
            {
                var commandHandler = appContext.Get<ICommandHandler>();

                if (!String.IsNullOrEmpty((string)commandHandler.RepoUrlToClone))
                {
                    return SelectPathAndCloneRepo(commandHandler.RepoUrlToClone)
                        .AsCompletion()
                        .Do(_ => { appContext.Get<IUsageTracker>().IncrementNumberOfOpenedURLs(); });
                }

                return Observable.Return(Unit.Default);
            });
        }

        /// <summary>
        /// Sends the repository to open on the message bus when the launch command names one.
        /// Restoring the cached selection is enabled only when no repository is being launched and
        /// the tutorial has been seen, and the binding subscription is kept until Dispose. When
        /// nothing is launched, the step completes empty.
        /// </summary>
        private IObservable<Unit> SetupInitialSelectedRepository()
        {
            return Observable.Defer(() =>
            {
                var commandHandler = appContext.Get<ICommandHandler>();

                var launchingRepository = !string.IsNullOrEmpty(commandHandler.RepositoryToOpen);
                var selectRepository = launchingRepository ? Observable.Defer(() =>
                {
                    messageBus.SendMessage(commandHandler.RepositoryToOpen, "RepositoryToOpen");
                    return Observable.Return(Unit.Default);
                }) : Observable.Empty<Unit>();

                var restoreSelection = !launchingRepository && userSettings.HasSeenTutorial;

                disposables.Add(SourceListViewModel.BindSelectedRepositoryToCache(restoreSelection).Subscribe());

                return selectRepository;
            });
        }

        /// <summary>
        /// Called from the constructor when either host's IsLoggedIn turns false. The first two
        /// values, one current value per host, are skipped, so the state at startup is not treated
        /// as a logout. Failures while saving are logged, not thrown.
        /// </summary>
        public void OnLoggedOut(IRepositoryHost repositoryHost)
        {
            // Reload local repositories to make sure, e.g., teams are de-authorized
            trackedRepositories.SaveAndReloadLocalsOnly(repositoryHost)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(
                    _ =>
                        log.Debug("Saved and reloaded local repos on sign out."),
                    ex =>
                        log.Warn("Failed to save tracked repositories.", ex)
                    );
        }

        /// <summary>
        /// Relayed through the replay subject that every repository view model received.
        /// </summary>
        public void Handle(ApplicationActivatedEvent message)
        {
            appBecameActiveSubject.OnNext(Unit.Default);
        }

        /// <summary>
        /// The flag makes repeated calls dispose the collected subscriptions only once.
        /// </summary>
        public void Dispose()
        {
            if (!isDisposed)
            {
                disposables.Dispose();
                isDisposed = true;
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Pairs a repository view model with its located view, so both current properties change
        /// together from one cached value.
        /// </summary>
        class RepositoryCacheEntry
        {
            public RepositoryCacheEntry(IRepositoryViewModel viewModel, RepositoryView view)
            {
                ViewModel = viewModel;
                View = view;
            }

            public IRepositoryViewModel ViewModel { get; private set; }

            public RepositoryView View { get; private set; }
        }
    }
}
