/*
 * Describes an account identity on a repository host, including its plan and private repository
 * counts, which Update refreshes in place from a GitHubUser.
 */
using GitHub.Api;
using ReactiveUI;

namespace GitHub.Models
{
    public interface IIdentity : IReactiveNotifyPropertyChanged
    {
        object Avatar { get; }
        string Email { get; }
        int Id { get; }
        bool IsOnFreePlan { get; }
        bool IsUser { get; }
        IRepositoryHost Host { get; }
        string Login { get; }
        string Name { get; }
        int OwnedPrivateRepos { get; }
        long PrivateReposInPlan { get; }

        void Update(GitHubUser ghUser);
    }
}
