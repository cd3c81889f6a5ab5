/*
 * Keeps a single account selection across three host tiles (GitHub, Enterprise and local
 * repositories) and derives from it which host is selected and whether that host is the local one.
 * The constructor wires reactive pipelines that rebuild the Enterprise tile when the model's
 * Enterprise host changes and map each selected account to its host tile. The same pipelines also
 * fall back to the local account when the selected account is removed or its host logs out.
 * KeepSelectedAccountInSync then re-points the selection at the matching tile, by account Id,
 * whenever a remote host's account collection changes.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Caliburn.Micro;
using GitHub.Helpers;
using GitHub.Models;
using ReactiveUI;
using GitHub.Services;

namespace GitHub.ViewModels
{
    /// <summary>
    /// VM that holds the GitHub and Enterprise hosts and acts as the master VM for the accounts list.
    /// </summary>
    [Export(typeof(IDashboardAccountsListViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DashboardAccountsListViewModel : ReactiveObject, IDashboardAccountsListViewModel
    {
        /// <summary>
        /// Backing helpers for the read-only derived properties; their values come only from the
        /// pipelines built in the constructor.
        /// </summary>
        readonly ObservableAsPropertyHelper<IDashboardHostTileViewModel> enterpriseHost;
        IDashboardHostTileViewModel githubHost;
        IDashboardAccountTileViewModel selectedAccount;
        readonly ObservableAsPropertyHelper<bool> isLocalHostSelected;
        readonly ObservableAsPropertyHelper<IDashboardHostTileViewModel> selectedHost;

        static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        [ImportingConstructor]
        public DashboardAccountsListViewModel(IRepositoryHosts model, IAppContext appContext)
        {
            Ensure.ArgumentNotNull(model, "model");
            Ensure.ArgumentNotNull(appContext, "appContext");

            Model = model;
            // The GitHub and local tiles are built once from the model's hosts, unlike the
            // Enterprise tile, which is rebuilt reactively below.
            GitHubHost = new DashboardHostTileViewModel(Model.GitHubHost, appContext);
            LocalHost = new DashboardHostTileViewModel(Model.LocalRepositoriesHost, appContext);

            // Emits a new tile each time Model.EnterpriseHost changes; the initial value is
            // computed from the current host so EnterpriseHost is usable before any change
            // arrives.
            enterpriseHost = this.WhenAny(x => x.Model.EnterpriseHost, x => x.Value)
                .Select(newEnterpriseHost => GetHostTileFromRepositoryHost(newEnterpriseHost, appContext))
                .ToProperty(this, x => x.EnterpriseHost, GetHostTileFromRepositoryHost(Model.EnterpriseHost, appContext));

            // Update the selected host
            selectedHost = this
                .WhenAny(x => x.SelectedAccount, x => x.Value)
                .Where(account => account != null)
                .Select(account => {
                    // Maps the account to its host tile; an account that is neither Enterprise nor
                    // GitHub, local or not, resolves to LocalHost. Null selections are filtered
                    // out above, so SelectedHost keeps its last host, or null before any
                    // selection.
                    if (account.Model.IsEnterprise)
                    {
                        return EnterpriseHost;
                    }
                    if (account.Model.IsGitHub)
                    {
                        return GitHubHost;
                    }
                    if (account.Model.IsLocal)
                    {
                        return LocalHost;
                    }
                    return LocalHost;
                })
                .ToProperty(this, accountsList => accountsList.SelectedHost);

            // Shared by the two pipelines below; IsLocalHostSelected compares tiles by reference
            // against LocalHost.
            var selectedHostChanged = this
                .WhenAny(accountsList => accountsList.SelectedHost, change => change.Value);

            // Update is-local-host-selected
            isLocalHostSelected = selectedHostChanged.Select(host => host == LocalHost)
                .ToProperty(this, accountsList => accountsList.IsLocalHostSelected);

            // Force reselecting an account when host switches.
            selectedHostChanged.Where(host => host != null)
                .Subscribe(_ =>
                {
                    // This line forces a reselect:
                    var selAccount = SelectedAccount;
                    // RaiseAndSetIfChanged raises nothing when the same value is assigned, so
                    // clearing first makes both assignments notify and subscribers see the account
                    // again.
                    SelectedAccount = null;
                    SelectedAccount = selAccount;
                });

            // Switch keeps only the current Accounts collection subscribed, so a replaced
            // collection stops reporting; removing the selected account's model falls back to the
            // local account.
            this.WhenAny(x => x.GitHubHost.Accounts, x => x.Value)
                .Select(x => x.BeforeItemsRemoved)
                .Switch()
                .Subscribe(x => { if (SelectedAccount != null && x.Model == SelectedAccount.Model) { SelectLocalRepositoriesAccount(); } });

            // Revert back to localhost if selection goes away
            Observable.Merge(
                this.WhenAny(x => x.Model.GitHubHost.IsLoggedIn, x => new { IsLoggedIn = x.Value, OtherHost = EnterpriseHost }),
                this.WhenAny(x => x.Model.EnterpriseHost.IsLoggedIn, x => new { IsLoggedIn = x.Value, OtherHost = GitHubHost }))
                .Skip(2) // False at the start so we don't want to immediately attempt to select the local account.
                .Where(x => !x.IsLoggedIn)
                .Subscribe(x => {
                    // Keeps the selection when it belongs to the local host or to the other host.
                    // For example, logging out of GitHub while an Enterprise account is selected
                    // changes nothing.
                    if (!LocalHost.Accounts.Contains(SelectedAccount) && !x.OtherHost.Accounts.Contains(SelectedAccount))
                    {
                        SelectLocalRepositoriesAccount();
                    }
                });

            // Runs after all other pipelines are wired, so its subscriptions see a fully built
            // view model.
            KeepSelectedAccountInSync();
        }

        void KeepSelectedAccountInSync()
        {
            // -1 means no account selected yet; the Id is captured from each non-null selection.
            var selectedAccountId = -1;

            this.WhenAny(x => x.SelectedAccount, x => x.Value)
                .Where(x => x != null)
                .Subscribe(next => { selectedAccountId = next.Model.Id; });

            this.WhenAny(x => x.GitHubHost.Accounts, x => x.Value)
                .Select(x => x.Changed)
                .Switch()
                .Subscribe(_ =>
                {
                    // When the GitHub collection changes, for example when rebuilt with new tile
                    // objects, the tile whose model has the remembered Id (say 42) is selected
                    // again, so the selection points at a live tile instead of a discarded one.
                    // Ids of zero or less are treated as no selection.
                    if (selectedAccountId > 0)
                    {
                        var next = GitHubHost.Accounts.FirstOrDefault(x => x.Model.Id == selectedAccountId);
                        if (next != null)
                        {
                            SelectedAccount = next;
                        }
                    }
                });

            // Filled from the same SelectedAccount stream as selectedAccountId, so the two hold
            // the same Id.
            var selectedEnterpriseAccountId = -1;

            this.WhenAny(x => x.SelectedAccount, x => x.Value)
                .Where(x => x != null)
                .Subscribe(next => { selectedEnterpriseAccountId = next.Model.Id; });

            this.WhenAny(x => x.EnterpriseHost.Accounts, x => x.Value)
                .Select(x => x.Changed)
                .Switch()
                .Subscribe(_ =>
                {
                    // Same resync as for GitHub, applied to Enterprise account changes; nothing is
                    // selected if no tile has the remembered Id.
                    if (selectedAccountId > 0)
                    {
                        var next = EnterpriseHost.Accounts.FirstOrDefault(x => x.Model.Id == selectedEnterpriseAccountId);
                        if (next != null)
                        {
                            SelectedAccount = next;
                        }
                    }
                });
        }

        /// <summary>
        /// Gets or sets the selected account
        /// </summary>
        public IDashboardAccountTileViewModel SelectedAccount
        {
            get { return selectedAccount; }
            // Raises change notification only when the value differs, which is what the host and
            // sync pipelines listen to.
            set { this.RaiseAndSetIfChanged(ref selectedAccount, value); }
        }

        /// <summary>
        /// Gets the Enterprise account host.
        /// </summary>
        public IDashboardHostTileViewModel EnterpriseHost
        {
            // Never recomputed here; the value is whatever the Enterprise pipeline last produced,
            // which may be the shared disconnected tile.
            get { return enterpriseHost.Value; }
        }

        /// <summary>
        /// Gets or sets the github host.
        /// </summary>
        public IDashboardHostTileViewModel GitHubHost
        {
            get { return githubHost; }
            set { this.RaiseAndSetIfChanged(ref githubHost, value); }
        }

        /// <summary>
        /// Gets the local host.
        /// </summary>
        public IDashboardHostTileViewModel LocalHost { get; private set; }

        /// <summary>
        /// Gets the host of the selected account.
        /// </summary>
        public IDashboardHostTileViewModel SelectedHost
        {
            // Null until the first non-null account is selected, since the helper has no initial
            // value.
            get { return selectedHost.Value; }
        }

        /// <summary>
        /// Gets a value indicating whether the the local host is selected. Useful for types that want to show/hide based on
        /// whether the local host is (or is not) selected.
        /// </summary>
        public bool IsLocalHostSelected
        {
            get { return isLocalHostSelected.Value; }
        }

        /// <summary>
        /// Gets the backing model.
        /// </summary>
        public IRepositoryHosts Model { get; private set; }

        /// <summary>
        /// Selects the first user-type account on the Enterprise tile; on a missing host or no user
        /// account it logs and leaves the selection unchanged.
        /// </summary>
        public void SelectEnterpriseUserAccount()
        {
            if (EnterpriseHost == null)
            {
                log.Error("Cannot select Enterprise user account because Enterprise host is null.");
                return;
            }

            var userAccount = EnterpriseHost.Accounts.FirstOrDefault(account => account.Model.IsUser);
            if (userAccount == null)
            {
                log.Error("Cannot select Enterprise user account because no user account was found.");
                return;
            }

            SelectedAccount = userAccount;
        }

        public void SelectGitHubUserAccount()
        {
            // Picks the first user-type account on the GitHub tile; if none exists it logs and
            // keeps the current selection.
            var userAccount = GitHubHost.Accounts.FirstOrDefault(account => account.Model.IsUser);
            if (userAccount == null)
            {
                log.Error("Cannot select GitHub user account because no user account was found.");
                return;
            }

            SelectedAccount = userAccount;
        }

        public void SelectLocalRepositoriesAccount()
        {
            // Takes the first local account, so the local host is expected to hold at least one
            // account when this runs.
            SelectedAccount = LocalHost.Accounts[0];
        }

        static IDashboardHostTileViewModel GetHostTileFromRepositoryHost(IRepositoryHost host, IAppContext appContext)
        {
            // The disconnected sentinel is compared by reference and mapped to the shared
            // disconnected tile instance; any other host gets a fresh tile.
            if (host != RepositoryHosts.DisconnectedRepositoryHost)
            {
                return new DashboardHostTileViewModel(host, appContext);
            }
            else
            {
                return DisconnectedEnterpriseHostTileViewModel.Instance;
            }
        }
    }
}
