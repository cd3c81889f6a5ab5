/*
 * Keeps the accounts a dashboard can choose from (the logged-in user plus organizations) and a
 * separate one-entry selection for the local account, and builds a filtered, sorted view of the
 * repository group for whichever account is chosen. The constructor wires all behavior as reactive
 * subscriptions. The two selections clear each other. A change of account or repository group
 * resets the filter text and rebuilds FilteredRepos. Login, logout and organization add/remove
 * events from the app context's current host edit Items. FilteredRepos is a derived collection
 * re-evaluated when the throttled filter text changes, and for the local account also when a
 * repository's IsPinned changes.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.ViewModels;
using ReactiveUI;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Concurrency;

namespace GitHub.Models
{
    [Export(typeof(IAccountGroup))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AccountGroup : ReactiveObject, IAccountGroup
    {
        readonly ObservableAsPropertyHelper<bool> isItemSelected; 
        readonly ObservableAsPropertyHelper<bool> isListFiltered;
        string filterText;
        ReactiveDerivedCollection<IRepositoryModel> filteredRepos;
        IRepositoryGroup repoGroup;
        IAccount selectedItem;
        IObservable<string> throttledFilterText;
        readonly ObservableAsPropertyHelper<bool> isLocalSelected;

        [ImportingConstructor]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Not Urgent. We can fix when we need to change this method.")]
        public AccountGroup(IAppContext appContext)
        {
            Ensure.ArgumentNotNull(appContext, "appContext");

            AppContext = appContext;
            RepoGroup = new RepositoryGroup(appContext);
            Items = new ReactiveCollection<IAccount>();
            LocalOnlyCollection = new SelectionCollectionHelper<IAccount>(new[] { Account.GetLocalAccount() });

            // IsItemSelected is true exactly when SelectedItem is not null, starting at false. It
            // uses the immediate scheduler so the mutual-exclusion subscriptions below read a
            // current value.
            isItemSelected = this.WhenAny(x => x.SelectedItem, x => x.Value != null)
                                 .ToProperty(this, x => x.IsItemSelected, false, Scheduler.Immediate);

            // Selecting a remote account clears the local selection, and the next subscription
            // does the reverse, so at most one of the two is set at a time. Each checks that the
            // other side is still selected, so clearing one side does not bounce back.
            this.WhenAny(x => x.IsItemSelected, x => x.Value)
                .Where(x => x && LocalOnlyCollection.IsItemSelected)
                .ObserveOn(Scheduler.Immediate)
                .Subscribe(_ => LocalOnlyCollection.SelectedItem = null);

            this.WhenAny(x => x.LocalOnlyCollection.IsItemSelected, x => x.Value)
                .Where(x => x && IsItemSelected)
                .ObserveOn(Scheduler.Immediate)
                .Subscribe(_ => SelectedItem = null);

            // Only the local flag (y) feeds the result; IsItemSelected is listed only as an extra
            // trigger for re-evaluation.
            isLocalSelected = this.WhenAny(x => x.IsItemSelected, x => x.LocalOnlyCollection.IsItemSelected, (x, y) => y.Value)
                                  .ToProperty(this, x => x.IsLocalSelected);

            // Filter text after a 100 ms throttle on the deferred scheduler, so the list is
            // re-filtered only after typing pauses. Both kinds of derived collection use it as
            // their reset signal.
            throttledFilterText = this.WhenAny(x => x.FilterText, x => x.Value)
                                      .Throttle(TimeSpan.FromMilliseconds(100), RxApp.DeferredScheduler);

            // Whenever the effective account (remote selection, else local) or RepoGroup changes,
            // the filter is cleared and the view rebuilt. The anonymous object only serves as a
            // trigger; its values are not read here.
            this.WhenAny(x => x.SelectedItem, x => x.LocalOnlyCollection.SelectedItem, x => x.RepoGroup,
                         (selected, localSelected, repoGroup) => new { Account = selected.Value ?? localSelected.Value, repoGroup })
                .Subscribe(x =>
                {
                    // Clearing first means the rebuilt collection starts unfiltered for the new
                    // account.
                    FilterText = null;
                    ReFilterRepos();
                });

            // ObservableForProperty skips the initial value, so IsListFiltered stays at its
            // default until FilterText first changes.
            isListFiltered = this.ObservableForProperty(x => x.FilterText)
                                   .Select(x => !String.IsNullOrEmpty(x.Value))
                                   .ToProperty(this, x => x.IsListFiltered);

            // Each time the host reports logged in, the user's account is inserted at the top of
            // Items.
            appContext.WhenAny(x => x.CurrentHost.IsLoggedIn, x => x.Value)
                .Where(loggedIn => loggedIn)
                .ObserveOn(RxApp.DeferredScheduler)
                .Subscribe(_ => OnUserLoggedIn(appContext.CurrentHost.User));

            // Skip(1) drops the initial value, so starting logged out does not call OnLoggedOut;
            // only a later change to false does.
            appContext.WhenAny(x => x.CurrentHost.IsLoggedIn, x => x.Value)
                .Skip(1)
                .Where(loggedIn => !loggedIn)
                .ObserveOn(RxApp.DeferredScheduler)
                .Subscribe(_ => OnLoggedOut());

            // CurrentHost is read once here, so these subscriptions follow the Organizations
            // collection of the host that is current at construction.
            appContext.CurrentHost.Organizations.ItemsAdded
                .ObserveOn(RxApp.DeferredScheduler)
                .Subscribe(OnOrgAdded);

            appContext.CurrentHost.Organizations.ItemsRemoved
                .ObserveOn(RxApp.DeferredScheduler)
                .Subscribe(OnOrgRemoved);
        }

        public void SelectLocalRepositories()
        {
            // Depends on LocalOnlyCollection having an entry at index 0; the constructor fills it
            // with the single local account.
            LocalOnlyCollection.SelectedItem = LocalOnlyCollection.Items[0];
        }

        public bool IsLocalSelected
        {
            get { return isLocalSelected.Value; }
        }

        public SelectionCollectionHelper<IAccount> LocalOnlyCollection { get; set; }

        public string FilterText
        {
            get { return filterText; }
            set { this.RaiseAndSetIfChanged(ref filterText, value); }
        }

        public ReactiveDerivedCollection<IRepositoryModel> FilteredRepos
        {
            get { return filteredRepos; }
            private set { this.RaiseAndSetIfChanged(ref filteredRepos, value); }
        }

        public bool IsListFiltered
        {
            get { return isListFiltered.Value; }
        }

        public IRepositoryGroup RepoGroup
        {
            get { return repoGroup; }
            set { this.RaiseAndSetIfChanged(ref repoGroup, value); }
        }

        public void ReFilterRepos()
        {
            // The remote selection wins over the local one. When neither is set,
            // FilterRepositoriesForAccount returns and the previous FilteredRepos stays.
            FilterRepositoriesForAccount(SelectedItem ?? LocalOnlyCollection.SelectedItem);
        }

        /// <summary>
        /// Null arguments compare as equal. Names compare ordinally ignoring case, so "alpha" sorts
        /// before "Beta". An empty name throws.
        /// </summary>
        public static int SortByName(IRepositoryModel x, IRepositoryModel y)
        {
            if (x == null || y == null)
            {
                return 0;
            }

            if (String.IsNullOrEmpty(x.Name) || String.IsNullOrEmpty(y.Name))
            {
                throw new InvalidOperationException("Found a repository without a name. This should never happen!");
            }

            return String.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Orders cloning repositories first, then pinned ones, then by name. bool.CompareTo ranks
        /// true above false, and comparing y to x reverses that so true sorts first. For example, a
        /// pinned "zeta" precedes an unpinned "alpha", and a cloning unpinned repository precedes
        /// both.
        /// </summary>
        public static int SortByPinnedIsCloningAndName(IRepositoryModel x, IRepositoryModel y)
        {
            if (x == null || y == null)
            {
                return 0;
            }

            if (y.IsCloning.CompareTo(x.IsCloning) != 0)
            {
                return y.IsCloning.CompareTo(x.IsCloning);
            }

            if (y.IsPinned.CompareTo(x.IsPinned) != 0)
            {
                return y.IsPinned.CompareTo(x.IsPinned);
            }

            if (String.IsNullOrEmpty(x.Name) || String.IsNullOrEmpty(y.Name))
            {
                throw new InvalidOperationException("Found a repository without a name. This should never happen!");
            }

            return String.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
        }

        public IRepositoryModel FindRepositoryByNameAndOwner(string repositoryName, string ownerName)
        {
            // Exact, case-sensitive match on both owner and name; returns null when none matches.
            return RepoGroup.Items.FirstOrDefault(p => p.Owner == ownerName && p.Name == repositoryName);
        }

        /// <summary>
        /// Case-insensitive substring test of the name; callers handle an empty filter before
        /// calling this.
        /// </summary>
        bool RepoNameContainsFilter(IRepositoryModel repo)
        {
            return repo.Name.Contains(FilterText, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Local view: keeps only repositories present on disk or currently cloning, then narrows
        /// them by the filter text.
        /// </summary>
        bool FilterLocal(IRepositoryModel repo)
        {
            if (!repo.HasLocal && !repo.IsCloning)
            {
                return false;
            }

            if (String.IsNullOrEmpty(FilterText))
            {
                return true;
            }

            return RepoNameContainsFilter(repo);
        }

        /// <summary>
        /// A user account sees repositories it owns or collaborates on; an organization account
        /// sees only repositories whose owner is the organization name. Both are then narrowed by
        /// the filter text.
        /// </summary>
        bool FilterRemote(IRepositoryModel repo, IAccount account)
        {
            if (account.IsUserAccount && (repo.Owner == account.Name || repo.IsCollaborator))
            {
                return String.IsNullOrEmpty(FilterText) || RepoNameContainsFilter(repo);
            }

            return !account.IsUserAccount && repo.Owner == account.Name && (String.IsNullOrEmpty(FilterText) || RepoNameContainsFilter(repo));
        }

        void FilterRepositoriesForAccount(IAccount account)
        {
            if (account == null)
            {
                return;
            }

            // Turns on per-item change tracking so that ItemChanged fires for the IsPinned changes
            // used below.
            RepoGroup.Items.ChangeTrackingEnabled = true;

            if (account.IsLocalItem)
            {
                // Pin changes are mapped to an empty string so they can merge with the filter text
                // into one reset signal; the string value is not used.
                IObservable<string> observableRepoChanged = RepoGroup.Items.ItemChanged
                                                                     .Where(x => x.PropertyName == "IsPinned")
                                                                     .Select(_ => "");
                var repoSelected = throttledFilterText.Merge(observableRepoChanged);

                // The previous derived collection is disposed before being replaced so it stops
                // following the source collection.
                var lastRepos = FilteredRepos;
                if (lastRepos != null)
                {
                    lastRepos.Dispose();
                }
                // For the local view, the merged reset signal is observed on the deferred
                // scheduler before being handed to the derived collection.
                FilteredRepos = RepoGroup.Items.CreateDerivedCollection(
                    x => x, FilterLocal, SortByPinnedIsCloningAndName, repoSelected.ObserveOn(RxApp.DeferredScheduler));
            }
            else
            {
                var lastRepos = FilteredRepos;
                if (lastRepos != null)
                {
                    lastRepos.Dispose();
                }

                FilteredRepos = RepoGroup.Items
                    .CreateDerivedCollection(x => x,
                                             x => FilterRemote(x, account),
                                             SortByName, throttledFilterText);
            }
        }

        public bool IsItemSelected
        {
            get { return isItemSelected.Value; }
        }

        public ReactiveCollection<IAccount> Items { get; private set; }

        protected IAppContext AppContext { get; private set; }

        public IAccount SelectedItem
        {
            get { return selectedItem; }
            set
            {
                this.RaiseAndSetIfChanged(ref selectedItem, value);
            }
        }

        protected static IAccount CreateFromRemote(IIdentity identity)
        {
            return new Account(identity, false);
        }

        static void UpdateOrg(IAccount item, IIdentity identity)
        {
            // Schedules the update on the deferred scheduler instead of running it inline.
            Scheduler.Schedule(RxApp.DeferredScheduler, () => {
                item.UpdateFromRemote(identity);
            });
        }

        void OnUserLoggedIn(IIdentity identity)
        {
            // The logged in user is always listed first in the combo
            Items.Insert(0, new Account(identity, true));
        }

        void OnLoggedOut()
        {
            Items.Clear();
            // After logout Items is emptied and the repository group is told to save and reload
            // its local repositories only.
            RepoGroup.SaveAndReloadLocalsOnly();
        }

        void OnOrgAdded(IIdentity identity)
        {
            // SingleOrDefault throws if more than one item shares the Id. An existing match is
            // updated in place rather than added again.
            var item = Items.SingleOrDefault(x => x.Id == identity.Id);
            if (item == null)
            {
                Items.Add(new Account(identity, false));
            }
            else
            {
                UpdateOrg(item, identity);
            }
        }

        void OnOrgRemoved(IIdentity identity)
        {
            // Removing an organization that is not listed does nothing.
            var item = Items.SingleOrDefault(x => x.Id == identity.Id);
            if (item == null)
            {
                return;
            }
            Items.Remove(item);
        }
    }
}
