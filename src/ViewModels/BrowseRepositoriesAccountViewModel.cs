/*
 * View model for one account's entry in a repository browser. It shows the account's details,
 * loads and sorts that account's repositories into tile view models, filters them by typed text
 * and drives the clone controls for the selected tile. LoadRepositoriesCommand runs
 * LoadAndSortRepositories, which fetches the full list from the host's API client.
 * UpdateRepositories then replaces or merges the tiles in Repositories on the main thread.
 * Spinners, empty and failure flags are derived from Repositories.Count, IsLoading, LoadingFailed
 * and IsStale. The clone command hands the selected tile's clone URL to the dashboard.
 */
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using ReactiveUI;
using LibGit2Sharp;
using System.Linq.Expressions;
using GitHub.Api;
using System.Reactive.Concurrency;

namespace GitHub.ViewModels
{
    public class BrowseRepositoriesAccountViewModel : ReactiveObject
    {
        /// <summary>
        /// Only its Value is read, and only when CloneSelectedRepositoryCommand executes, so the
        /// dashboard is first resolved at clone time.
        /// </summary>
        readonly Lazy<IDashboardViewModel> _dashboardViewModel;

        // Store off the list of repositories
        ITrackedRepositories _trackedRepositories;
        public ITrackedRepositories TrackedRepositories { get { return _trackedRepositories; } private set { this.RaiseAndSetIfChanged(ref _trackedRepositories, value); } }

        IAccount _account;
        public IAccount Account { get { return _account; } private set { this.RaiseAndSetIfChanged(ref _account, value); } }

        /// <summary>
        /// Starts at 0 until the Account.Id observation yields a value.
        /// </summary>
        readonly ObservableAsPropertyHelper<int> _id;
        public int Id { get { return _id.Value; } }

        readonly ObservableAsPropertyHelper<string> _name;
        public string Name { get { return _name.Value; } }

        readonly ObservableAsPropertyHelper<string> _login;
        public string Login { get { return _login.Value; } }

        readonly ObservableAsPropertyHelper<object> _avatar;
        public object Avatar { get { return _avatar.Value; } }

        readonly ObservableAsPropertyHelper<bool> _isGitHub;
        public bool IsGitHub { get { return _isGitHub.Value; } }

        readonly ObservableAsPropertyHelper<bool> _isEnterprise;
        public bool IsEnterprise { get { return _isEnterprise.Value; } }

        // Status stuff
        readonly ObservableAsPropertyHelper<bool> _isLoading;
        public bool IsLoading { get { return _isLoading.Value; } }

        /// <summary>
        /// Set to true by the LoadRepositoriesCommand.ThrownExceptions subscription and reset to
        /// false at the start of every load.
        /// </summary>
        bool _loadingFailed;
        public bool LoadingFailed { get { return _loadingFailed; } set { this.RaiseAndSetIfChanged(ref _loadingFailed, value); } }

        readonly ObservableAsPropertyHelper<bool> _showAccountProgressSpinner;
        public bool ShowAccountProgressSpinner { get { return _showAccountProgressSpinner.Value; } }

        readonly ObservableAsPropertyHelper<bool> _showListProgressSpinner;
        public bool ShowListProgressSpinner { get { return _showListProgressSpinner.Value; } }

        readonly ObservableAsPropertyHelper<bool> _showLoadFailedInfo;
        public bool ShowLoadFailedInfo { get { return _showLoadFailedInfo.Value; } }

        readonly ObservableAsPropertyHelper<bool> _showRepositoriesList;
        public bool ShowRepositoriesList { get { return _showRepositoriesList.Value; } }

        // Filtering stuff
        readonly ObservableAsPropertyHelper<bool> _filterTextIsEnabled;
        public bool FilterTextIsEnabled { get { return _filterTextIsEnabled.Value; } }

        string _filterText;
        public string FilterText { get { return _filterText; } set { this.RaiseAndSetIfChanged(ref _filterText, value); } }

        readonly ObservableAsPropertyHelper<bool> _showAccountHasNoRepositories;
        public bool ShowAccountHasNoRepositories { get { return _showAccountHasNoRepositories.Value; } }

        ReactiveList<IBrowseRepositoriesRepositoryTileViewModel> _repositories;
        public ReactiveList<IBrowseRepositoriesRepositoryTileViewModel> Repositories { get { return _repositories; } private set { this.RaiseAndSetIfChanged(ref _repositories, value); } }

        IReactiveDerivedList<IBrowseRepositoriesRepositoryTileViewModel> _filteredRepositories;
        public IReactiveDerivedList<IBrowseRepositoriesRepositoryTileViewModel> FilteredRepositories { get { return _filteredRepositories; } private set { this.RaiseAndSetIfChanged(ref _filteredRepositories, value); } }

        IBrowseRepositoriesRepositoryTileViewModel _selectedRepository;
        public IBrowseRepositoriesRepositoryTileViewModel SelectedRepository { get { return _selectedRepository; } set { this.RaiseAndSetIfChanged(ref _selectedRepository, value); } }

        readonly ObservableAsPropertyHelper<string> _cloneButtonRepoNameText;
        public string CloneButtonRepoNameText { get { return _cloneButtonRepoNameText.Value; } }

        readonly ObservableAsPropertyHelper<bool> _emphasisCloneRepoNameText;
        public bool EmphasisCloneRepoNameText { get { return _emphasisCloneRepoNameText.Value; } }

        public ReactiveCommand<IRepositoryModel> CloneSelectedRepositoryCommand { get; private set; }

        readonly ObservableAsPropertyHelper<bool> _showCloneRepositoryPane;
        public bool ShowCloneRepositoryPane { get { return _showCloneRepositoryPane.Value; } }

        readonly ObservableAsPropertyHelper<bool> _showRepositoryAlreadyClonedPane;
        public bool ShowRepositoryAlreadyClonedPane { get { return _showRepositoryAlreadyClonedPane.Value; } }

        /// <summary>
        /// True from construction until the first completed update, so the "no repositories"
        /// message is not shown before any load has finished.
        /// </summary>
        bool _isStale;
        public bool IsStale { get { return _isStale; } set { this.RaiseAndSetIfChanged(ref _isStale, value); } }

        readonly ObservableAsPropertyHelper<string> _groupName;
        public string GroupName { get { return _groupName.Value; } }

        IBrowseRepositoriesContextMenu contextMenu;
        public IBrowseRepositoriesContextMenu ContextMenu { get { return contextMenu; } private set { this.RaiseAndSetIfChanged(ref contextMenu, value); } }

        public ReactiveCommand<List<GitHubRepository>> LoadRepositoriesCommand { get; private set; }

        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        public BrowseRepositoriesAccountViewModel(ITrackedRepositories trackedRepositories, IAccount account,
            Lazy<IDashboardViewModel> dashboardViewModel, IBrowseRepositoriesContextMenu contextMenu)
        {
            Ensure.ArgumentNotNull(trackedRepositories, nameof(trackedRepositories));
            Ensure.ArgumentNotNull(account, nameof(account));
            Ensure.ArgumentNotNull(dashboardViewModel, nameof(dashboardViewModel));

            // Account is assigned before the WhenAny chains below are built, so they start from
            // this account's values.
            Account = account;
            TrackedRepositories = trackedRepositories;
            this._dashboardViewModel = dashboardViewModel;
            ContextMenu = contextMenu;

            // Account details
            _id = this.WhenAny(x => x.Account.Id, x => x.Value).ToProperty(this, x => x.Id, 0);
            _name = this.WhenAny(x => x.Account.Name, x => x.Value).ToProperty(this, x => x.Name);
            _login = this.WhenAny(x => x.Account.Login, x => x.Value).ToProperty(this, x => x.Login);
            _avatar = this.WhenAny(x => x.Account.Avatar, x => x.Value).ToProperty(this, x => x.Avatar);
            _isGitHub = this.WhenAny(x => x.Account.IsGitHub, x => x.Value).ToProperty(this, x => x.IsGitHub, false);
            _isEnterprise = this.WhenAny(x => x.Account.IsEnterprise, x => x.Value).ToProperty(this, x => x.IsEnterprise, false);
            // Follows the IsEnterprise property rather than Account directly, yielding
            // "Enterprise" when it is true and "GitHub" otherwise.
            _groupName = this.WhenAny(x => x.IsEnterprise, enterprise => enterprise.Value ? "Enterprise" : "GitHub")
                .ToProperty(this, x => x.GroupName);

            // Repositories
            Repositories = new ReactiveList<IBrowseRepositoriesRepositoryTileViewModel>();

            // Case changes alone do not emit, which matches the case-insensitive match in
            // FilterRepository. Throttle waits for 100 ms without typing before signalling, so one
            // pause in typing causes one re-filter.
            var filterChanges = this.WhenAny(x => x.FilterText, x => x.Value)
                .DistinctUntilChanged(StringComparer.OrdinalIgnoreCase)
                .Throttle(TimeSpan.FromMilliseconds(100), RxApp.MainThreadScheduler);

            // Items are passed through unchanged and kept only when FilterRepository accepts them.
            // A filterChanges signal resets the collection and re-evaluates every item against the
            // current FilterText.
            FilteredRepositories = Repositories.CreateDerivedCollection(x => x, FilterRepository, signalReset: filterChanges);

            // Each execution subscribes to a fresh LoadAndSortRepositories observable, so every
            // run fetches again.
            LoadRepositoriesCommand = ReactiveCommand.CreateAsyncObservable(_ => LoadAndSortRepositories());
            // IsLoading is true while a load is executing.
            _isLoading = LoadRepositoriesCommand.IsExecuting.ToProperty(this, x => x.IsLoading);

            // A failed load flips LoadingFailed; the tiles already in Repositories are left as
            // they were.
            LoadRepositoriesCommand.ThrownExceptions.Subscribe(ex =>
            {
                LoadingFailed = true;
            });

            // Set before _showAccountHasNoRepositories is built, so that flag starts as false.
            IsStale = true;
            // Spinner for a reload over an existing list: 5 tiles while loading gives true here
            // and false for the list spinner; 0 tiles while loading gives the reverse.
            _showAccountProgressSpinner = this.WhenAny(
                x => x.Repositories.Count,
                x => x.IsLoading,
                (repoCount, isLoading) => repoCount.Value > 0 && isLoading.Value)
                .ToProperty(this, x => x.ShowAccountProgressSpinner);

            _showListProgressSpinner = this.WhenAny(
                x => x.Repositories.Count,
                x => x.IsLoading,
                (repoCount, isLoading) => repoCount.Value == 0 && isLoading.Value)
                .ToProperty(this, x => x.ShowListProgressSpinner);

            // Failure info appears only when there is nothing to show; if an earlier load filled
            // the list, a failed refresh keeps the list visible.
            _showLoadFailedInfo = this.WhenAny(
                x => x.LoadingFailed,
                x => x.Repositories.Count,
                (loadingFailed, repoCount) => loadingFailed.Value && repoCount.Value == 0)
                .ToProperty(this, x => x.ShowLoadFailedInfo);

            // True only after a load has completed and returned zero repositories.
            _showAccountHasNoRepositories = this.WhenAny(
                x => x.IsStale,
                x => x.Repositories.Count,
                (isStale, repoCount) => !isStale.Value && repoCount.Value == 0)
                .ToProperty(this, x => x.ShowAccountHasNoRepositories);

            _showRepositoriesList = this.WhenAny(
                x => x.Repositories.Count,
                x => x.Value > 0)
                .ToProperty(this, x => x.ShowRepositoriesList);

            _filterTextIsEnabled = this.WhenAny(
                x => x.Repositories.Count,
                x => x.Value > 0)
                .ToProperty(this, x => x.FilterTextIsEnabled);

            // Falls back to the word "repository" when no tile is selected.
            _cloneButtonRepoNameText = this.WhenAny(x => x.SelectedRepository, x => x.Value)
                .Select(x => x != null ? x.Name : "repository")
                .ToProperty(this, x => x.CloneButtonRepoNameText);

            _emphasisCloneRepoNameText = this.WhenAny(x => x.SelectedRepository, x => x.Value != null)
                .ToProperty(this, x => x.EmphasisCloneRepoNameText);

            // Switch drops the previous tile's HasLocalClone subscription whenever the selection
            // changes. Enablement therefore follows only the currently selected tile: enabled when
            // it has no local clone, disabled when nothing is selected.
            var canCloneSelected = this
                .WhenAny(x => x.SelectedRepository, x => x.Value)
                .Select(selected => selected != null
                    ? selected.WhenAny(x => x.HasLocalClone, x => !x.Value)
                    : Observable.Return(false))
                .Switch();

            // StartWith(false) keeps the command disabled until the first selection value arrives.
            // SelectedRepository is read when the command runs, not when it was enabled.
            CloneSelectedRepositoryCommand = ReactiveCommand.CreateAsyncObservable(
                canCloneSelected.StartWith(false),
                _ => this._dashboardViewModel.Value.SelectPathAndCloneRepo(SelectedRepository.Model.CloneUrl));

            // With no selection this pane shows (true) and the already-cloned pane hides (false);
            // with a selection the two take opposite values of HasLocalClone. Exactly one of them
            // is true at any time.
            _showCloneRepositoryPane = this
                .WhenAny(x => x.SelectedRepository, x => x.Value)
                .Select(x => x != null
                    ? x.WhenAny(r => r.HasLocalClone, r => !r.Value)
                    : Observable.Return(true))
                .Switch()
                .ToProperty(this, x => x.ShowCloneRepositoryPane);

            _showRepositoryAlreadyClonedPane = this
                .WhenAny(x => x.SelectedRepository, x => x.Value)
                .Select(x => x != null
                    ? x.WhenAny(r => r.HasLocalClone, r => r.Value)
                    : Observable.Return(false))
                .Switch()
                .ToProperty(this, x => x.ShowRepositoryAlreadyClonedPane);

            // Every new non-null selection asks the tile to recheck for a local clone, which then
            // feeds the HasLocalClone-driven properties above.
            this.WhenAny(x => x.SelectedRepository, x => x.Value)
                .Where(x => x != null)
                .Subscribe(x => x.RefreshHasLocalCloneCommand.Execute(null));
        }

        /// <summary>
        /// Picks the current user's repositories when Account.IsUser, otherwise the organization's
        /// repositories by Account.Login. ToList gathers the whole stream and emits once, after it
        /// completes. The list is sorted by name, ignoring case, then moved to the main thread
        /// before UpdateRepositories changes Repositories.
        /// </summary>
        private IObservable<List<GitHubRepository>> LoadAndSortRepositories()
        {
            LoadingFailed = false;

            var client = Account.Host.ApiClient;

            IObservable<GitHubRepository> result = Account.IsUser
                ? client.GetCurrentUserRepositoriesStreamed()
                : client.GetOrganizationRepositoriesStreamed(Account.Login);

            var repos = result.ToList()
                .Select(repositories => repositories.OrderBy(r => r.Name, StringComparer.OrdinalIgnoreCase).ToList());

            return repos.ObserveOn(RxApp.MainThreadScheduler).Do(
                newRepositories => UpdateRepositories(newRepositories));
        }

        /// <summary>
        /// Three cases: an empty result clears the list. An empty current list is filled in one
        /// batch, with change notifications suppressed so observers see a single reset instead of
        /// one change per tile. Otherwise the two lists are merged, which keeps the existing tile
        /// instances, so SelectedRepository still points into the list.
        /// </summary>
        void UpdateRepositories(IList<GitHubRepository> newRepositories)
        {
            if (newRepositories.Count == 0)
                Repositories.Clear();
            else if (Repositories.Count == 0)
            {
                using (Repositories.SuppressChangeNotifications())
                {
                    Repositories.Clear();
                    Repositories.AddRange(newRepositories.Select(x => CreateRepoTileVM(x)));
                }
            }
            else
            {
                MergeRepositories(Repositories, newRepositories);
            }

            IsStale = false;
        }

        BrowseRepositoriesRepositoryTileViewModel CreateRepoTileVM(GitHubRepository model)
        {
            return new BrowseRepositoriesRepositoryTileViewModel(TrackedRepositories, Account, model);
        }

        /// <summary>
        /// Both lists are indexed by repository Id; a duplicate Id in either list makes
        /// Dictionary.Add throw. Tiles whose Id is in both lists are updated in place. Ids present
        /// only in the new list are inserted at their index in the new list. Ids missing from it
        /// are removed. Example: current [A(1), B(2), C(3)] and new [A, C, D(4)]: A and C are
        /// updated, index 1 (B) is removed, then D is inserted at index 2, giving [A, C, D].
        /// </summary>
        void MergeRepositories(
            IList<IBrowseRepositoriesRepositoryTileViewModel> currentList,
            IList<GitHubRepository> newList)
        {
            var currentMap = new Dictionary<int, int>();
            currentList.ForEach((r, ix) => currentMap.Add(r.Id, ix));

            var newMap = new Dictionary<int, int>();
            newList.ForEach((r, ix) => newMap.Add(r.Id, ix));

            var removeList = new List<int>();
            var addList = new List<Tuple<int, GitHubRepository>>();

            foreach (var kvp in newMap)
            {
                var id = kvp.Key;
                var index = kvp.Value;
                var repo = newList[index];

                int currentIndex;
                if (currentMap.TryGetValue(id, out currentIndex))
                {
                    currentList[currentIndex].Update(repo);
                }
                else
                {
                    addList.Add(Tuple.Create(index, repo));
                }
            }

            foreach (var kvp in currentMap)
            {
                var id = kvp.Key;
                var index = kvp.Value;
                if (!newMap.ContainsKey(id))
                    removeList.Add(index);
            }

            // Removing from the highest index down keeps the lower indices recorded in removeList
            // valid while items are removed.
            removeList.OrderByDescending(x => x).ForEach(currentList.RemoveAt);
            // Tiles that already existed keep their relative order; only new tiles are placed by
            // their index in the new list.
            addList.ForEach(ixAndRepo => currentList.Insert(ixAndRepo.Item1, CreateRepoTileVM(ixAndRepo.Item2)));
        }

        /// <summary>
        /// A null, empty or whitespace filter keeps every tile. Otherwise the name must contain the
        /// text, ignoring case, so "hub" matches "GitHub".
        /// </summary>
        bool FilterRepository(IBrowseRepositoriesRepositoryTileViewModel repo)
        {
            if (String.IsNullOrWhiteSpace(FilterText)) return true;
            return repo.Name.IndexOf(FilterText ?? "", StringComparison.OrdinalIgnoreCase) != -1;
        }
    }
}
