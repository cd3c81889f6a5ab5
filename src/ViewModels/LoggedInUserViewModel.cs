/*
 * Exposes one repository host's signed-in account to a view: its login, name, avatar,
 * private-repository usage, plan text and enterprise address, plus commands to log out and to open
 * billing. The constructor builds each read-only property as an ObservableAsPropertyHelper fed by
 * WhenAny over the Host chain, so the property recomputes when Host, its User or a watched member
 * raises a change notification. EnterpriseUrl in turn feeds ShowEnterpriseUrl, and IsLoggingOut
 * gates LogoutCommand. Both command handlers use the constructor's host argument directly rather
 * than reading the Host property.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public class LoggedInUserViewModel : ReactiveObject, ILoggedInUserViewModel
    {
        /// <summary>
        /// Backing field for Host, which is assigned only in the constructor; the setter raises a
        /// notification so WhenAny expressions rooted at Host pick up the value.
        /// </summary>
        IRepositoryHost host;

        private IRepositoryHost Host
        {
            get { return host; }
            set { this.RaiseAndSetIfChanged(ref host, value); }
        }

        /// <summary>
        /// Resolved once from the app context; logout reads and clears its EnterpriseHost.
        /// </summary>
        readonly IRepositoryHosts repositoryHosts;

        readonly ObservableAsPropertyHelper<string> username;
        public string Username { get { return username.Value; } }

        readonly ObservableAsPropertyHelper<string> fullName;
        public string FullName { get { return fullName.Value; } }
        
        readonly ObservableAsPropertyHelper<object> avatar;
        public object Avatar { get { return avatar.Value; } }

        readonly ObservableAsPropertyHelper<bool> showEnterpriseUrl;
        public bool ShowEnterpriseUrl { get { return showEnterpriseUrl.Value; } }

        readonly ObservableAsPropertyHelper<bool> showPrivateRepositoryUsage;
        public bool ShowPrivateRepositoryUsage { get { return showPrivateRepositoryUsage.Value; } }

        readonly ObservableAsPropertyHelper<bool> showUnlimitedPrivateRepositoryUsage;
        public bool ShowUnlimitedPrivateRepositoryUsage { get { return showUnlimitedPrivateRepositoryUsage.Value; } }

        readonly ObservableAsPropertyHelper<int> ownedPrivateRepos;
        public int OwnedPrivateRepos { get { return ownedPrivateRepos.Value; } }

        readonly ObservableAsPropertyHelper<long> privateReposInPlan;
        public long PrivateReposInPlan { get { return privateReposInPlan.Value; } }

        readonly ObservableAsPropertyHelper<string> enterpriseUrl;
        public string EnterpriseUrl { get { return enterpriseUrl.Value; } }

        readonly ObservableAsPropertyHelper<string> planDescription;
        public string PlanDescription { get { return planDescription.Value; } }

        readonly ObservableAsPropertyHelper<bool> showPlanDescription;
        public bool ShowPlanDescription { get { return showPlanDescription.Value; } }

        readonly ObservableAsPropertyHelper<bool> showManagePlan;
        public bool ShowManagePlan { get { return showManagePlan.Value; } }
        
        bool isLoggingOut;
        public bool IsLoggingOut
        {
            get { return isLoggingOut; }
            private set { this.RaiseAndSetIfChanged(ref isLoggingOut, value); }
        }

        public ReactiveCommand<object> LogoutCommand { get; private set; }
        public ReactiveCommand<object> ManageCommand { get; private set; }

        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        public LoggedInUserViewModel(IAppContext appContext, IRepositoryHost host)
        {
            Host = host;
            repositoryHosts = appContext.Get<IRepositoryHosts>();
            
            username = this.WhenAny(x => x.Host.User.Login, x => x.Value)
                .ToProperty(this, x => x.Username);

            fullName = this.WhenAny(x => x.host.User.Name, x => x.Value)
                .ToProperty(this, x => x.FullName);

            avatar = this.WhenAny(x => x.Host.User.Avatar, x => x.Value)
                .ToProperty(this, x => x.Avatar);

            // True only for a limited plan on a non-enterprise host, for example unlimited false
            // and enterprise false gives true; on an enterprise host this and the unlimited flag
            // below are both false.
            showPrivateRepositoryUsage = this.WhenAny(x => x.Host.User.HasUnlimitedPrivateRepositories,
                                                      x => x.Host.IsEnterprise,
                                                      (unlimited, isEnterprise) => !unlimited.Value && !isEnterprise.Value)
                .ToProperty(this, x => x.ShowPrivateRepositoryUsage);

            showUnlimitedPrivateRepositoryUsage = this.WhenAny(x => x.Host.User.HasUnlimitedPrivateRepositories,
                                                               x => x.Host.IsEnterprise,
                                                               (unlimited, isEnterprise) => unlimited.Value && !isEnterprise.Value)
                .ToProperty(this, x => x.ShowUnlimitedPrivateRepositoryUsage);

            // Each change of HasUnlimitedPrivateRepositories selects a new inner stream: either
            // live owned/available counts or a fixed string. Switch unsubscribes from the previous
            // inner stream, so count updates from a limited plan cannot overwrite the unlimited
            // text after the flag flips. Example: owned 3, available 5 gives "Using 3 of 5 private
            // repositories".
            planDescription = this.WhenAny(x => x.Host.User.HasUnlimitedPrivateRepositories,
                                           hasUnlimited => hasUnlimited.Value)
                .Select(hasUnlimited => !hasUnlimited ?
                        this.WhenAny(x => x.Host.User.OwnedPrivateRepos,
                                     x => x.Host.User.PrivateReposInPlan,
                                     (owned, available) =>
                                        FormatPlanDescriptionForLimitedPlan(owned.Value, available.Value))
                        : Observable.Return("Unlimited private repositories"))
                .Switch()
                .ToProperty(this, x => x.PlanDescription);

            // Plan text is shown only for non-enterprise hosts.
            showPlanDescription = this.WhenAny(x => x.Host.IsEnterprise, x => !x.Value)
                .ToProperty(this, x => x.ShowPlanDescription);

            ownedPrivateRepos = this.WhenAny(x => x.Host.User.OwnedPrivateRepos, x => x.Value)
                .ToProperty(this, x => x.OwnedPrivateRepos);

            privateReposInPlan = this.WhenAny(x => x.Host.User.PrivateReposInPlan, x => x.Value)
                .ToProperty(this, x => x.PrivateReposInPlan);

            // Null unless the host is both logged in and enterprise; a missing address or ApiUri
            // also yields null through FormatEnterpriseUrl.
            enterpriseUrl = this.WhenAny(x => x.Host, x => x.Host.IsLoggedIn, x => x.Host.IsEnterprise,
                                         (x,y,z) => new { Host = x.Value, IsLoggedIn =  y.Value, IsEnterprise = z.Value } )
                .Select(x => !x.IsEnterprise || !x.IsLoggedIn ? null : FormatEnterpriseUrl(x.Host.Address))
                .ToProperty(this, x => x.EnterpriseUrl);
    
            // Watches this view model's own EnterpriseUrl, which updates because ToProperty raises
            // its change notification.
            showEnterpriseUrl = this.WhenAny(x => x.EnterpriseUrl, x => !string.IsNullOrEmpty(x.Value))
                .ToProperty(this, x => x.ShowEnterpriseUrl);

            // The command is disabled while a logout is running.
            var canLogout = this.WhenAny(x => x.IsLoggingOut, x => !x.Value);
            LogoutCommand = ReactiveCommand.Create(canLogout);
            // SelectMany runs each logout and flattens its result; IsLoggingOut is reset when
            // that logout ends, and a failed logout ends the run without an error. canLogout keeps
            // the command disabled meanwhile, so logouts do not overlap.
            LogoutCommand.SelectMany(_ =>
            {
                // Set before LogOut is called so canLogout turns false and the command disables at
                // once.
                IsLoggingOut = true;
                return host.LogOut().Finally(() =>
                {
                    // Finally runs whether LogOut completes or fails; if this host is the
                    // registered enterprise host, the registration is cleared.
                    if (host.IsEnterprise && repositoryHosts.EnterpriseHost.Equals(host))
                    {
                        repositoryHosts.EnterpriseHost = null;
                    }
                    IsLoggingOut = false;
                })
                .Catch(Observable.Empty<Unit>());
            })
            .Subscribe(x => IsLoggingOut = false);

            // The manage link and ManageCommand share one rule: available only when the host is
            // not enterprise.
            showManagePlan = this.WhenAny(x => x.Host.IsEnterprise, x => !x.Value).ToProperty(this, x => x.ShowManagePlan);
            var isEnabled = this.WhenAny(x => x.Host.IsEnterprise, x => !x.Value);
            ManageCommand = ReactiveCommand.Create(isEnabled);
            ManageCommand.Subscribe(_ =>
            {
                // The browser is resolved from the app context on each execution, and the billing
                // address comes from the host's current User.
                var browser = appContext.Get<IBrowser>();
                browser.OpenUrl(host.User.Billing());
            });
        }

        static string FormatEnterpriseUrl(HostAddress hostAddress)
        {
            if (hostAddress != null && hostAddress.ApiUri != null)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}://{1}/", hostAddress.ApiUri.Scheme, hostAddress.ApiUri.Host);
            }
            return null;
        }

        /// <summary>
        /// A plan with zero private repositories gets the free-plan text whatever the owned count;
        /// otherwise both numbers are formatted with the invariant culture, for example 2 and 10
        /// give "Using 2 of 10 private repositories".
        /// </summary>
        static string FormatPlanDescriptionForLimitedPlan(int ownedPrivateRepositories, long privateReposInPlan)
        {
            if (privateReposInPlan == 0)
            {
                return "Free plan (no private repositories)";
            }

            return string.Format(CultureInfo.InvariantCulture, "Using {0} of {1} private repositories",
                                 ownedPrivateRepositories, privateReposInPlan);
        }
    }
}
