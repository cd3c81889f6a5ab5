/*
 * Turns an Octokit user or organization into a bindable account: the constructor copies its
 * fields, derives plan flags from the private repository counts, and starts loading the avatar
 * when a provider is given. Update copies fresh API data onto the same instance, so holders see
 * changes through property notifications; Id, Host and IsUser are fixed at construction. The
 * host-derived flags read the host each time.
 */
using System;
using System.Reactive.Concurrency;
using GitHub.Api;
using GitHub.Helpers;
using NLog;
using ReactiveUI;
using Octokit;

namespace GitHub.Models
{
    /// <summary>
    /// A user or organization account on a host, kept up to date by Update. The avatar starts as
    /// the default image and is replaced when the account's own has loaded.
    /// </summary>
    public class Account : ReactiveObject, IAccount
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        // The API gives a plan without a limit on private repositories as this many.
        const long unlimitedPrivateRepositories = 9999;

        readonly IAvatarProvider avatarProvider;
        readonly ObservableAsPropertyHelper<bool> isOnFreePlan;
        readonly ObservableAsPropertyHelper<bool> hasMaximumPrivateRepositories;
        readonly ObservableAsPropertyHelper<bool> hasUnlimitedPrivateRepositories;
        object avatar;
        string email;
        bool isSiteAdmin;
        string login;
        string name;
        int ownedPrivateRepos;
        long privateReposInPlan;

        /// <summary>
        /// Without an avatar provider (the local account) the account has no avatar.
        /// </summary>
        public Account(IRepositoryHost host, Octokit.Account apiAccount, IAvatarProvider avatarProvider)
        {
            Ensure.ArgumentNotNull(host, nameof(host));
            Ensure.ArgumentNotNull(apiAccount, nameof(apiAccount));

            Host = host;
            Id = apiAccount.Id;
            // Octokit's Organization and GitHubOrganization both count as organizations; any other
            // account type, such as User, is a user.
            IsUser = !(apiAccount is Organization || apiAccount is GitHubOrganization);
            this.avatarProvider = avatarProvider;

            // With Scheduler.Immediate each derived flag updates as soon as its source property is
            // set; a missing plan maps to 0, so an account without a plan is on the free plan.
            isOnFreePlan = this.WhenAny(x => x.PrivateReposInPlan, x => x.Value == 0)
                .ToProperty(this, x => x.IsOnFreePlan, false, Scheduler.Immediate);
            // True once owned reaches the plan: 5 owned of 5 gives true, 3 of 5 gives false, and
            // with a plan of 0 any count gives true.
            hasMaximumPrivateRepositories = this.WhenAny(x => x.OwnedPrivateRepos, x => x.PrivateReposInPlan,
                    (owned, inPlan) => owned.Value >= inPlan.Value)
                .ToProperty(this, x => x.HasMaximumPrivateRepositories, false, Scheduler.Immediate);
            // A plan of 9999 or more private repositories reads as unlimited.
            hasUnlimitedPrivateRepositories = this.WhenAny(x => x.PrivateReposInPlan, x => x.Value >= unlimitedPrivateRepositories)
                .ToProperty(this, x => x.HasUnlimitedPrivateRepositories, false, Scheduler.Immediate);

            // Runs after the helpers exist so the first values already feed the derived flags.
            UpdateFrom(apiAccount);
            if (avatarProvider != null)
                LoadAvatar(apiAccount);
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

        public int Id { get; private set; }
        public IRepositoryHost Host { get; private set; }
        /// <summary>
        /// These read the host on each access rather than storing the flags.
        /// </summary>
        public bool IsEnterprise { get { return Host.IsEnterprise; } }
        public bool IsGitHub { get { return Host.IsGitHub; } }
        public bool IsLocal { get { return Host.IsLocal; } }
        public bool IsUser { get; private set; }
        public bool IsOnFreePlan { get { return isOnFreePlan.Value; } }
        public bool HasMaximumPrivateRepositories { get { return hasMaximumPrivateRepositories.Value; } }
        public bool HasUnlimitedPrivateRepositories { get { return hasUnlimitedPrivateRepositories.Value; } }

        public bool IsSiteAdmin
        {
            get { return isSiteAdmin; }
            private set { this.RaiseAndSetIfChanged(ref isSiteAdmin, value); }
        }

        // The public service's site administrators are its staff.
        public bool IsGitHubStaff { get { return IsGitHub && IsSiteAdmin; } }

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

        /// <summary>
        /// Both Update overloads share UpdateFrom; only the user overload can change IsSiteAdmin.
        /// </summary>
        public void Update(User ghUser)
        {
            Ensure.ArgumentNotNull(ghUser, nameof(ghUser));

            UpdateFrom(ghUser);
        }

        public void Update(Organization org)
        {
            Ensure.ArgumentNotNull(org, nameof(org));

            UpdateFrom(org);
        }

        void UpdateFrom(Octokit.Account apiAccount)
        {
            Email = apiAccount.Email;
            Login = apiAccount.Login;
            Name = apiAccount.Name;
            OwnedPrivateRepos = apiAccount.OwnedPrivateRepos;
            // A missing plan counts as 0 private repositories.
            PrivateReposInPlan = apiAccount.Plan == null ? 0 : apiAccount.Plan.PrivateRepos;
            // Only a User carries the site-admin flag, so an account built from an organization
            // keeps IsSiteAdmin false.
            var user = apiAccount as User;
            if (user != null)
                IsSiteAdmin = user.SiteAdmin;
        }

        void LoadAvatar(Octokit.Account apiAccount)
        {
            // The default user or organization image shows until the real one arrives; if loading
            // fails the default stays and a warning is logged.
            Avatar = IsUser ? avatarProvider.DefaultUserBitmapImage : avatarProvider.DefaultOrgBitmapImage;
            avatarProvider.GetAvatar(apiAccount)
                .Subscribe(image => Avatar = image, ex => log.Warn("Failed to get avatar.", ex));
        }
    }
}
