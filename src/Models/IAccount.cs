/*
 * Account contract built on Octokit and ReactiveUI. It exposes identity, host, plan and
 * private-repository counts, with property-change notification so views can bind to it.
 */
using Octokit;
using ReactiveUI;

namespace GitHub.Models
{
    public interface IAccount : IReactiveNotifyPropertyChanged
    {
        object Avatar { get; }
        string Email { get; }
        int Id { get; }
        bool IsEnterprise { get; }
        bool IsGitHub { get; }
        bool IsLocal { get; }
        bool IsOnFreePlan { get; }
        bool HasMaximumPrivateRepositories { get; }
        bool HasUnlimitedPrivateRepositories { get; }
        bool IsUser { get; }
        bool IsSiteAdmin { get; }
        bool IsGitHubStaff { get; }
        IRepositoryHost Host { get; }
        string Login { get; }
        string Name { get; }
        int OwnedPrivateRepos { get; }
        long PrivateReposInPlan { get; }
        /// <summary>
        /// Refreshes the account from an Octokit user; the overload below does the same from an
        /// organization.
        /// </summary>
        void Update(User ghUser);
        void Update(Organization org);
    }
}
