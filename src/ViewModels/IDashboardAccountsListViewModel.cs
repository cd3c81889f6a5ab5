using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    /// <summary>
    /// The lists of hosts and accounts on the left side of the dashboard.
    /// </summary>
    public interface IDashboardAccountsListViewModel : IReactiveObject
    {
        /// <summary>
        /// There is one tile for each host kind; each tile lists its own accounts.
        /// </summary>
        IDashboardHostTileViewModel EnterpriseHost { get; }
        IDashboardHostTileViewModel GitHubHost { get; }
        IDashboardHostTileViewModel LocalHost { get; }
        IRepositoryHosts Model { get;  }
        /// <summary>
        /// Settable, unlike SelectedHost, so an account can be assigned directly.
        /// </summary>
        IDashboardAccountTileViewModel SelectedAccount { get; set; }
        /// <summary>
        /// Get-only, so the host cannot be assigned through this interface. The Select methods
        /// below request a host together with its first account.
        /// </summary>
        IDashboardHostTileViewModel SelectedHost { get; }
        /// <summary>
        /// Get-only like SelectedHost; SelectLocalRepositoriesAccount is the shown way to request
        /// this host.
        /// </summary>
        bool IsLocalHostSelected { get; }

        /// <summary>
        /// Explicitly request selection of the Enterprise host and first account
        /// within the host.
        /// </summary>
        /// <remarks>
        /// The dashboard automatically selects a sensible account choice when it
        /// is loaded - typically this would be the currently logged in enterprise
        /// user. However, sometimes we wish to specifically choose the first enterprise
        /// account in scenarios where there is more than one account. This method
        /// provides the ability to do that.
        /// </remarks>
        void SelectEnterpriseUserAccount();

        /// <summary>
        /// Explicitly request selection of the GitHub host and first account
        /// within the host.
        /// </summary>
        /// <remarks>
        /// The dashboard automatically selects a sensible account choice when it
        /// is loaded - typically this would be the currently logged in GitHub.com
        /// user. However, sometimes we wish to specifically choose the first
        /// GitHub.com account in scenarios where there is more than one account. This
        /// method provides the ability to do that.
        /// </remarks>
        void SelectGitHubUserAccount();

        /// <summary>
        /// Explicitly request selection of the "Local" host and first account
        /// within the host.
        /// </summary>
        /// <remarks>
        /// The dashboard automatically selects a sensible account choice when it
        /// is loaded - typically this would be the currently logged in GitHub.com
        /// user. However, sometimes we wish to specifically choose the "Local"
        /// account.
        /// </remarks>
        void SelectLocalRepositoriesAccount();
    }
}
