/*
 * Account summary for a logged-in user. It gives the avatar, names, enterprise URL and plan
 * description, private repository usage counts, flags for which parts to show, and logout and
 * manage commands.
 */
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface ILoggedInUserViewModel
    {
        object Avatar { get; }
        bool ShowEnterpriseUrl { get; }
        bool ShowPrivateRepositoryUsage { get; }
        bool ShowUnlimitedPrivateRepositoryUsage { get; }
        bool ShowPlanDescription { get; }
        bool ShowManagePlan { get; }
        ReactiveCommand<object> LogoutCommand { get; }
        ReactiveCommand<object> ManageCommand { get; }
        int OwnedPrivateRepos { get; }
        /// <summary>
        /// Typed long while OwnedPrivateRepos is int, so comparing the two widens the owned count
        /// to long.
        /// </summary>
        long PrivateReposInPlan { get; } 
        string Username { get; }
        string FullName { get; }
        string EnterpriseUrl { get; }
        string PlanDescription { get; }
    }
}
