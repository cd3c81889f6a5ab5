/*
 * Observable model of a GitHub user or organization account, filled from GitHubUser data and
 * raising change notifications for binding. The constructor fixes the id, kind and host, sets a
 * default avatar by kind, and derives IsOnFreePlan from the private repository allowance. It then
 * calls Update, and later Update calls apply only data with the same id. The real avatar loads
 * asynchronously and replaces the default when it arrives.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using GitHub.Api;
using GitHub.Extensions;
using GitHub.Helpers;
using NLog;
using ReactiveUI;

namespace GitHub.Models
{
    public class Identity : ReactiveObject, IIdentity
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        private object avatar;
        private string email;
        /// <summary>
        /// Follows PrivateReposInPlan through WhenAny and is true exactly when the plan allows 0
        /// private repos; for example, a plan of 5 gives false.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> isOnFreePlan;
        private string login;
        private string name;
        private int ownedPrivateRepos;
        private long privateReposInPlan;

        public Identity(IAvatarProvider avatarProvider, IRepositoryHost host, GitHubUser ghUser)
        {
            Ensure.ArgumentNotNull(avatarProvider, "avatarProvider");
            Ensure.ArgumentNotNull(host, "host");
            Ensure.ArgumentNotNull(ghUser, "ghUser");

            AvatarProvider = avatarProvider;
            Host = host;

            isOnFreePlan = this.WhenAny(
               x => x.PrivateReposInPlan, x => x.Value == 0)
               .ToProperty(this, x => x.IsOnFreePlan);

            // Anything that is not a GitHubOrganization counts as a user. This choice also selects
            // the default avatar and whether collaborator repos are included.
            IsUser = !(ghUser is GitHubOrganization);
            Avatar = IsUser ? AvatarProvider.DefaultUserBitmapImage : AvatarProvider.DefaultOrgBitmapImage;
            // Set before the Update call, because Update ignores data whose id differs from Id.
            Id = ghUser.Id;

            Update(ghUser);
        }

        public object Avatar
        {
            get { return avatar; }
            private set { this.RaiseAndSetIfChanged(ref avatar, value); }
        }

        public string Email
        {
            get { return email; }
            private set { this.RaiseAndSetIfChanged(ref email, value); }
        }

        public IRepositoryHost Host { get; private set; }

        public int Id { get; private set; }

        public bool IsOnFreePlan
        {
            get { return isOnFreePlan.Value; }
        }

        public bool IsUser { get; private set; }

        public string Login
        {
            get { return login; }
            private set { this.RaiseAndSetIfChanged(ref login, value); }
        }

        public string Name
        {
            get { return name; }
            private set { this.RaiseAndSetIfChanged(ref name, value); }
        }

        public int OwnedPrivateRepos
        {
            get { return ownedPrivateRepos; }
            private set { this.RaiseAndSetIfChanged(ref ownedPrivateRepos, value); }
        }

        public long PrivateReposInPlan
        {
            get { return privateReposInPlan; }
            private set { this.RaiseAndSetIfChanged(ref privateReposInPlan, value); }
        }

        public void Update(GitHubUser ghUser)
        {
            Ensure.ArgumentNotNull(ghUser, "ghUser");

            // Data for another account is silently ignored rather than mixed into this one.
            if (Id != ghUser.Id)
            {
                return;
            }

            Email = ghUser.Email;
            Login = ghUser.Login;
            Name = ghUser.Name;
            OwnedPrivateRepos = ghUser.OwnedPrivateRepos;
            // A missing plan is treated as 0 private repos, which makes IsOnFreePlan true.
            PrivateReposInPlan = ghUser.Plan == null ? 0 : ghUser.Plan.PrivateRepos;

            // Each Update starts a new avatar request. Until it returns, the current avatar stays,
            // and a failure is only logged.
            AvatarProvider.GetAvatar(ghUser)
                .Subscribe(next => Avatar = next, ex => log.WarnException("Failed to get avatar.", ex));
        }

        protected IAvatarProvider AvatarProvider { get; private set; }

        /// <summary>
        /// A repo belongs to this identity when its owner equals Login. For users, repos they
        /// collaborate on also count; for organizations they do not.
        /// </summary>
        private bool IncludeRepo(IRepositoryModel repo)
        {
            if (repo.Owner.Equals(Login))
            {
                return true;
            }

            if (IsUser && repo.IsCollaborator)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sorts by name, ignoring case with ordinal rules. A null on either side counts as equal,
        /// and an empty name throws. For example, "alpha" against "Beta" gives a negative result.
        /// </summary>
        private static int SortRepoByName(IRepositoryModel first, IRepositoryModel second)
        {
            if (first == null || second == null)
            {
                return 0;
            }

            if (string.IsNullOrEmpty(first.Name) || string.IsNullOrEmpty(second.Name))
            {
                throw new InvalidOperationException("Repository does not have a name.");
            }

            return string.Compare(first.Name, second.Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
