using GitHub.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using ReactiveUI;
using GitHub.Models;
using GitHub.Helpers;
using System.Runtime.CompilerServices;
using System.Reactive.Linq;
using System.Reactive;
using NLog;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace GitHub.ViewModels
{
    /// <summary>
    /// Host tile whose scalar properties mirror the model, and whose Accounts list holds exactly
    /// one tile per account: the user first, then organizations, or none while signed out.
    /// </summary>
    public class DashboardHostTileViewModel : ReactiveObject, IDashboardHostTileViewModel
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        private readonly ObservableAsPropertyHelper<object> avatar;
        private readonly ObservableAsPropertyHelper<bool> isGitHub;
        private readonly ObservableAsPropertyHelper<bool> isLoggedIn;
        private readonly ObservableAsPropertyHelper<bool> isLoggingIn;
        private readonly ObservableAsPropertyHelper<bool> isLocal;
        private readonly ObservableAsPropertyHelper<string> login;
        private readonly ObservableAsPropertyHelper<string> title;

        public ViewModelActivator Activator { get; protected set; }

        IAccount[] organizations;

        public DashboardHostTileViewModel(IRepositoryHost model, IAppContext appContext)
        {
            Ensure.ArgumentNotNull(model, "model");
            Ensure.ArgumentNotNull(appContext, "appContext");

            Model = model;
            // Seeds tiles from the user and current orgs regardless of sign-in state; a null user
            // is skipped. The first run of the sign-in subscription then keeps these tiles by
            // reference, or removes all of them when signed out.
            Accounts = new ReactiveList<IDashboardAccountTileViewModel>(new[] { Model.User }
                .Concat(Model.Organizations)
                .WhereNotNull()
                .Select(CreateTile));

            avatar = this
                .WhenAny(x => x.Model.User.Avatar, x => x.Value)
                .ToProperty(this, vm => vm.Avatar);

            isGitHub = this
                .WhenAny(x => x.Model.IsGitHub, x => x.Value)
                .ToProperty(this, vm => vm.IsGitHub);

            isLoggedIn = this
                .WhenAny(x => x.Model.IsLoggedIn, x => x.Value)
                .ToProperty(this, vm => vm.IsLoggedIn);

            isLoggingIn = this
                .WhenAny(x => x.Model.IsLoggingIn, x => x.Value)
                .ToProperty(this, vm => vm.IsLoggingIn);

            isLocal = this
                .WhenAny(x => x.Model.IsLocal, x => x.Value)
                .ToProperty(this, vm => vm.IsLocal);

            login = this
                .WhenAny(x => x.Model.User.Login, x => x.Value)
                .ToProperty(this, vm => vm.Login);

            title = this
                .WhenAny(x => x.Model.Title, x => x.Value)
                .ToProperty(this, vm => vm.Title);

            // Starting with a Reset makes Organizations hold a snapshot before the first change
            // arrives, so the account subscription below sees the orgs at once instead of a null
            // array.
            this.WhenAnyObservable(x => x.Model.Organizations.Changed)
                .StartWith(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset))
                .Select(_ => Model.Organizations.ToArray())
                .BindTo(this, x => x.Organizations);

            // every time we get loggedIn or our org list change we bind the Accounts up to date
            // so we can switch between our users and organization orgs
            this.WhenAny(x => x.Model.IsLoggedIn, x => x.Model.User, x => x.Organizations,
                    (loggedIn, user, orgs) => !loggedIn.Value ? Enumerable.Empty<IAccount>() : new[] { user.Value }.Concat(orgs.Value).WhereNotNull())
                .Subscribe(accounts =>
                    {
                        // because accounts are transient in the data layer, we need to always check if the backing model is the same
                        // if not, we create a new tile for those and remove the old ones by disposing of them and removing their
                        // WhenAny subscriptions

                        // we create tiles for the accounts that don't have a matching tile yet
                        var toAdd = accounts.Where(account => Accounts.FirstOrDefault(a => object.ReferenceEquals(a.Model, account)) == null)
                            .Select(CreateTile)
                            .ToList();

                        // we create a list of current tiles that still have a matching account
                        var toRemoveMatching = accounts.Select(account => Accounts.FirstOrDefault(a => object.ReferenceEquals(a.Model, account)))
                            .WhereNotNull().ToList();

                        log.Debug(CultureInfo.InvariantCulture, "We have {0} new accounts to add", toAdd.Count);
                        // Tiles whose model is no longer among the current accounts; matching is
                        // by reference, so an account object replaced with an equal but new
                        // instance loses its tile and gets a fresh one. The cast throws unless
                        // every tile in Accounts is a DashboardAccountTileViewModel, which holds
                        // while CreateTile is the only source.
                        var toRemove = Accounts.Except(toRemoveMatching).Cast<DashboardAccountTileViewModel>().ToList();
                        log.Debug(CultureInfo.InvariantCulture, "We have {0} old tiles to remove", toRemove.Count);

                        // let's not spam changes, in case this is an org-full situation
                        using (Accounts.SuppressChangeNotifications())
                        {
                            // make sure our existing tiles don't have any trailing WhenAny subscriptions
                            foreach (var existingTile in toRemove)
                            {
                                // this ensures the subscription is killed
                                existingTile.Activator.Deactivate();
                                // Deactivate before removing, so a removed tile keeps no WhenAny
                                // subscription alive on its account.
                                Accounts.Remove(existingTile);
                            }

                            // Added after removals, so with user A and orgs B, C going to A, C, D
                            // the list ends as A, C, D with one reset notification.
                            var accountList = accounts.ToList();
                            foreach (var tile in toAdd)
                                Accounts.Insert(accountList.FindIndex(a => object.ReferenceEquals(a, tile.Model)), tile);
                        }
                    });
        }

        /// <summary>
        /// Every tile is activated on creation; the removal path relies on this to pair with
        /// Deactivate.
        /// </summary>
        static DashboardAccountTileViewModel CreateTile(IAccount x)
        {
            var tile = new DashboardAccountTileViewModel(x);
            tile.Activator.Activate();
            return tile;
        }

        public object Avatar { get { return avatar.Value; } }
        public bool IsGitHub { get { return isGitHub.Value; } }
        public bool IsLoggedIn { get { return isLoggedIn.Value; } }
        public bool IsLoggingIn { get { return isLoggingIn.Value; } }
        public bool IsLocal { get { return isLocal.Value; } }
        public string Login { get { return login.Value; } }
        public string Title { get { return title.Value; } }
        public IRepositoryHost Model { get; private set; }
        public ReactiveList<IDashboardAccountTileViewModel> Accounts { get; private set; }

        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        protected IAccount[] Organizations
        {
            get { return organizations; }
            set { this.RaiseAndSetIfChanged(ref organizations, value); }
        }
    }
}
