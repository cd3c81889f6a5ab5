/*
 * The constructor copies the login into Name and sets IsGitHub, IsUser and IsOnFreePlan; every
 * other property starts at its default (false, zero or null) and can be set afterwards.
 */
using System.Diagnostics.CodeAnalysis;
using GitHub.Models;
using Octokit;
using ReactiveUI;

namespace GitHub.SampleData
{
    /// <summary>
    /// A user account on the public service, named by its login; it has no avatar.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AccountDesigner : ReactiveObject, IAccount
    {
        public AccountDesigner(string login)
        {
            Login = login;
            Name = login;
            IsGitHub = true;
            IsUser = true;
            IsOnFreePlan = true;
        }

        public object Avatar { get; set; }
        public string Email { get; set; }
        public int Id { get; set; }
        public bool IsEnterprise { get; set; }
        public bool IsGitHub { get; set; }
        public bool IsLocal { get; set; }
        public bool IsOnFreePlan { get; set; }
        public bool HasMaximumPrivateRepositories { get; set; }
        public bool HasUnlimitedPrivateRepositories { get; set; }
        public bool IsUser { get; set; }
        public bool IsSiteAdmin { get; set; }
        public bool IsGitHubStaff { get; set; }
        public IRepositoryHost Host { get; set; }
        public string Login { get; set; }
        public string Name { get; set; }
        public int OwnedPrivateRepos { get; set; }
        public long PrivateReposInPlan { get; set; }

        /// <summary>
        /// Both Update overloads ignore the user or organization they get, so the account's values
        /// never change through them.
        /// </summary>
        public void Update(User ghUser)
        {
        }

        public void Update(Organization org)
        {
        }
    }
}
