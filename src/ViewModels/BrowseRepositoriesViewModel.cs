/*
 * Builds the list of signed-in accounts (each host's user followed by its organizations) from the
 * GitHub and Enterprise hosts, and decides whether the browse view or the login view shows. The
 * constructor wires the reactive pipelines. Being shown, and changes to a host's login state, user
 * or organizations, are merged and throttled into calls to RefreshHosts. RefreshHosts rebuilds
 * Accounts, reusing existing account view models, and then emits RefreshAccountsSignal. Other
 * pipelines pick the first account once visible, reload stale repositories and clear the previous
 * account's filter text.
 */
#define CODE_ANALYSIS

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    /// <summary>
    /// Exported through MEF with a shared creation policy, so every importer of
    /// IBrowseRepositoriesViewModel receives the same instance.
    /// </summary>
    [Export(typeof(IBrowseRepositoriesViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BrowseRepositoriesViewModel : ReactiveObject, IBrowseRepositoriesViewModel
    {
        readonly IRepositoryHosts hosts;
        readonly ITrackedRepositories trackedRepositories;
        /// <summary>
        /// Lazy, so the dashboard view model is only resolved when OpenLogIn runs or an account
        /// view model uses it.
        /// </summary>
        readonly Lazy<IDashboardViewModel> dashboardViewModel;

        BrowseRepositoriesAccountViewModel selectedAccount;
        ReactiveList<BrowseRepositoriesAccountViewModel> accounts;
        bool showGroups;
        bool isShowing;

        readonly ObservableAsPropertyHelper<bool> showLogInView;
        readonly ObservableAsPropertyHelper<bool> showBrowseView;
        /// <summary>
        /// Scheduled on the main thread scheduler; RefreshHosts pushes a value on every call, even
        /// when the account list did not change.
        /// </summary>
        readonly ScheduledSubject<Unit> refreshAccountsSignal = new ScheduledSubject<Unit>(RxApp.MainThreadScheduler);

        readonly IBrowseRepositoriesContextMenu contextMenu;

        public BrowseRepositoriesAccountViewModel SelectedAccount
        {
            get { return selectedAccount; }
            set { this.RaiseAndSetIfChanged(ref selectedAccount, value); }
        }

        public ReactiveList<BrowseRepositoriesAccountViewModel> Accounts
        {
            get { return accounts; }
            private set { this.RaiseAndSetIfChanged(ref accounts, value); }
        }

        public bool ShowGroups
        {
            get { return showGroups; }
            set { this.RaiseAndSetIfChanged(ref showGroups, value); }
        }

        public bool IsShowing
        {
            get { return isShowing; }
            set { this.RaiseAndSetIfChanged(ref isShowing, value); }
        }

        /// <summary>
        /// Initial value false, then always the inverse of ShowBrowseView.
        /// </summary>
        public bool ShowLoginView
        {
            get { return showLogInView.Value; }
        }

        public bool ShowBrowseView
        {
            get { return showBrowseView.Value; }
        }

        public IObservable<Unit> RefreshAccountsSignal
        {
            get { return refreshAccountsSignal; }
        }

        public ReactiveCommand<Unit> OpenLogIn
        {
            get;
            private set;
        }

        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1505:AvoidUnmaintainableCode",
            Justification = "Ain't nobody got time to fix this.")]
        [ImportingConstructor]
        public BrowseRepositoriesViewModel(
            ITrackedRepositories trackedRepositories,
            IRepositoryHosts hosts,
            Lazy<IDashboardViewModel> dashboardViewModel,
            IBrowseRepositoriesContextMenu contextMenu,
            ILoginShell loginShell)
        {
            Ensure.ArgumentNotNull(trackedRepositories, "trackedRepositories");
            Ensure.ArgumentNotNull(hosts, "hosts");
            Ensure.ArgumentNotNull(dashboardViewModel, "dashboardViewModel");

            this.hosts = hosts;
            this.trackedRepositories = trackedRepositories;
            this.dashboardViewModel = dashboardViewModel;
            this.contextMenu = contextMenu;

            Accounts = new ReactiveList<BrowseRepositoriesAccountViewModel>();

            // Starts the dashboard's HidePopups command and chains showing the login shell after
            // that execution observable through ContinueAfter.
            OpenLogIn = ReactiveCommand.CreateAsyncObservable(_ =>
            {
                var hidePopups = dashboardViewModel.Value.HidePopups.ExecuteAsync();

                return hidePopups.ContinueAfter(() =>
                {
                    loginShell.ShowLoginView();
                    return Observable.Return(Unit.Default);
                });
            });

            // Called once before the pipelines below are built, so Accounts already holds any
            // logged-in accounts when ShowBrowseView first evaluates the count.
            RefreshHosts();

            // Track when we're shown - pass any changes to hosts that have happened while we
            // weren't being shown to the view model.
            var shown = this.WhenAny(x => x.IsShowing, x => x.Value)
                .Where(x => x)
                .SelectUnit();

            // WhenAny follows the property chains through hosts, so swapping a host object or
            // changing its IsLoggedIn or User both count as a change.
            var hostsChanged = Observable.Merge(shown,
                this.WhenAny(x => x.hosts.GitHubHost.IsLoggedIn, x => x.hosts.GitHubHost.User, (x, y) => Unit.Default),
                this.WhenAnyObservable(x => x.hosts.GitHubHost.Organizations.Changed).Select(_ => Unit.Default),
                this.WhenAny(x => x.hosts.EnterpriseHost.IsLoggedIn, x => x.hosts.EnterpriseHost.User, (x, y) => Unit.Default),
                this.WhenAnyObservable(x => x.hosts.EnterpriseHost.Organizations.Changed).Select(_ => Unit.Default));

            // A burst of changes, such as a login that changes both the user and the
            // organizations, collapses into one RefreshHosts once 250 ms pass with no new change.
            hostsChanged.Throttle(TimeSpan.FromMilliseconds(250), RxApp.MainThreadScheduler)
                .Subscribe(_ => RefreshHosts());

            // If we get stale, we need to refresh all the organizations.
            shown.Subscribe(_ =>
            {
                // Marking every account stale makes the selected one reload through the IsStale
                // pipeline below.
                Accounts.ForEach(x => x.IsStale = true);
            });

            showBrowseView = this.WhenAny(x => x.Accounts.Count, x => x.Value > 0)
                .ToProperty(this, x => x.ShowBrowseView, false);

            showLogInView = this.WhenAny(x => x.ShowBrowseView, x => !x.Value)
                .ToProperty(this, x => x.ShowLoginView, false);
            
            // Fires when either the selected account or its IsStale flag changes; only a non-null
            // stale account loads its repositories.
            this.WhenAny(x => x.SelectedAccount, x => x.SelectedAccount.IsStale, (x, y) => x.Value)
                .WhereNotNull()
                .Where(x => x.IsStale)
                .Subscribe(x =>
            {
                x.LoadRepositoriesCommand.Execute(null);
            });

            // Reset the filter text when an account change
            this.WhenAny(x => x.SelectedAccount, x => x.Value)
                .Aggregate((prev, cur) =>
                {
                    // Aggregate seeds with the first value and, on each later selection, clears
                    // the previous account's filter. Aggregate only emits on completion, so the
                    // Subscribe exists just to keep this side effect running.
                    if (prev != null)
                    {
                        prev.FilterText = "";
                    }
                    return cur;
                })
                .Subscribe();

            // When we're setting SelectedAccount, we need the account list to be there, and
            // we ourselves need to be visible (otherwise the first item in the group will be
            // selected and cause thrashing).
            this.WhenAny(
                x => x.Accounts.Count,
                x => x.SelectedAccount,
                x => x.IsShowing,
                (count, selected, showing) => count.Value > 0 && selected.Value == null && showing.Value)
                .Where(x => x)
                .Subscribe(_ => SelectedAccount = Accounts.First());

            // When we're shown, make sure repositories that we have cloned locally are tagged.
            this.WhenAny(x => x.IsShowing, x => x.Value)
                .Where(x => x)
                .Subscribe(_ =>
            {
                // Each time the view becomes visible, re-checks whether the selected repository
                // has a local clone.
                if (SelectedAccount != null &&
                    SelectedAccount.SelectedRepository != null)
                {
                    SelectedAccount.SelectedRepository.RefreshHasLocalCloneCommand.Execute(null);
                }
            });
        }

        void RefreshHosts()
        {
            // Order is the GitHub user, the GitHub organizations, then the Enterprise user and its
            // organizations.
            var accounts = new List<IAccount>();
            accounts.AddRange(GetLoggedInAccounts(hosts.GitHubHost));
            accounts.AddRange(GetLoggedInAccounts(hosts.EnterpriseHost));

            // Reusing view models keeps their loaded repositories and selection across refreshes.
            var newAccounts = accounts.Select(GetOrCreateAccountViewModel).ToList();

            // When reused view models leave the sequence equal, the list is left untouched and
            // raises no notifications.
            if (!Accounts.SequenceEqual(newAccounts))
            {
                // Suppressing notifications makes Clear plus AddRange appear as one reset, so
                // Count observers never see the empty list in between and ShowBrowseView does not
                // flicker.
                using (Accounts.SuppressChangeNotifications())
                {
                    Accounts.Clear();
                    Accounts.AddRange(newAccounts);
                }
            }

            // True only when both kinds are present. For example, a GitHub user with two
            // organizations and no Enterprise login gives false.
            ShowGroups =
                Accounts.Any(x => x.IsGitHub) &&
                Accounts.Any(x => x.IsEnterprise);

            refreshAccountsSignal.OnNext(Unit.Default);
        }

        BrowseRepositoriesAccountViewModel GetOrCreateAccountViewModel(IAccount newAccount)
        {
            // == on the IAccount interface compares references, so a new account object from a
            // host gets a fresh view model.
            return Accounts.FirstOrDefault(x => x.Account == newAccount) ??
                new BrowseRepositoriesAccountViewModel(trackedRepositories, newAccount, dashboardViewModel, contextMenu);
        }

        static IEnumerable<IAccount> GetLoggedInAccounts(IRepositoryHost host)
        {
            // A null or logged-out host yields nothing; otherwise the user comes first, then each
            // organization.
            if (host != null && host.IsLoggedIn)
            {
                yield return host.User;

                foreach (var org in host.Organizations)
                {
                    yield return org;
                }
            }
        }
    }
}
