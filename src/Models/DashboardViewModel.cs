/*
 * Defines the contracts for the dashboard screen and the account grouping it shows. The dashboard
 * exposes navigation actions, refresh, add-repository and clear-filter commands, a filter string,
 * host and repository tiles, and the selected repository, and reaches its accounts through
 * IAccountGroup. The account group holds a selectable account list, a repository group, its own
 * filter text, a derived collection of filtered repositories with ReFilterRepos alongside it, and
 * a lookup of a repository by name and owner.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.Models
{
    public interface IDashboardViewModel : IReactiveNotifyPropertyChanged, IScreen
    {
        bool IsShowingLocalLoadingProgress { get; }
        string AccountListLabel { get; }

        void ShowAbout();
        void ShowRepository();
        void ShowSettings();
        void StopTracking(IRepositoryModel repository);
        void ShowLicenses();
        void ShowCheckForUpdates();
        void ShowDashboard();
        IAccountGroup Accounts { get; }
        ViewModels.IShowLoginButtonModel ShowLoginButtonModel { get; }
        void AddReposFromPaths(IEnumerable<string> directories);
        ViewModels.OptionsMenu Options { get; }
        void ShowLogin();
        ViewModels.IDashboardHostsViewModel Hosts { get; }
        IEnumerable<ViewModels.IDashboardRepositoryTileViewModel> Repositories { get; }
        IRepositoryModel SelectedRepository { get; }

        ReactiveCommand AddRepositoryCommand { get; }
        ReactiveCommand ClearFilterCommand { get; }

        string FilterText { get; set; }
        ReactiveCommand RefreshCommand { get; }

        void CloneAgain(IRepositoryModel repo);
    }

    public interface IAccountGroup
    {
        void SelectLocalRepositories();
        bool IsLocalSelected { get; }

        /// <summary>
        /// LocalOnlyCollection, FilterText, RepoGroup and SelectedItem are the only members of the
        /// account group that have setters.
        /// </summary>
        Extensions.SelectionCollectionHelper<IAccount> LocalOnlyCollection { get; set; }
        string FilterText { get; set; }

        ReactiveDerivedCollection<IRepositoryModel> FilteredRepos { get; }
        bool IsListFiltered { get; }
        IRepositoryGroup RepoGroup { get; set; }
        ReactiveCollection<IAccount> Items { get; }
        IAccount SelectedItem { get; set; }
        void ReFilterRepos();

        IRepositoryModel FindRepositoryByNameAndOwner(string repositoryName, string ownerName);
    }
}
