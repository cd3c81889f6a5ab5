/*
 * A view model for a branch-picker popup. It keeps a change-tracked list of branch models and a
 * derived view of that list, filtered by throttled filter text and sorted with any to-be-created
 * entry first. A separate one-item collection holds the head branch. Branches reload when the
 * repository head changes or the popup opens, and the head is refreshed on its own stream. Loads,
 * head refreshes and checkouts all merge results through UpdateBranch, and both commands go
 * through CheckoutBranchInternal.
 */
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using NLog;

namespace GitHub.ViewModels
{
    public class BranchesViewModel : ReactiveModalScreen, IBranchesViewModel
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        readonly IGitClient git;
        readonly IRepositoryViewModel repo;
        readonly IUsageTracker usageTracker;

        /// <summary>
        /// Holds FilterText delayed by 100 ms on the UI scheduler. FilterBranch reads this value
        /// instead of FilterText, so the view is only re-filtered once typing pauses.
        /// </summary>
        readonly ObservableAsPropertyHelper<string> filterTextSnapshot;
        IReactiveDerivedList<IOldBranchModel> branchesCollectionView;
        IOldBranchModel currentBranch;
        string filterText;
        bool isPopupVisible;
        bool isCreatingNewBranch;
        string newBranchName;

        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode",
            Justification = "Go away")]
        public BranchesViewModel(IRepositoryViewModel repo, IGitClient git, IUsageTracker usageTracker)
        {
            Ensure.ArgumentNotNull(repo, "repo");
            Ensure.ArgumentNotNull(git, "git");

            this.repo = repo;
            this.git = git;
            this.usageTracker = usageTracker;

            // Change tracking makes property changes on items, such as IsHead, raise item-changed
            // notifications that the derived view can react to.
            Branches = new SelectionCollectionHelper<IOldBranchModel> { Items = { ChangeTrackingEnabled = true } };
            CurrentBranchCollection = new SelectionCollectionHelper<IOldBranchModel>();

            // The two collections have mutually exclusive selections: selecting in one clears the
            // other. Setting the other side to null makes its IsItemSelected false, which fails
            // the Where, so the two subscriptions do not trigger each other back and forth.
            this.WhenAny(x => x.Branches.IsItemSelected, x => x.Value)
                .Where(x => x && CurrentBranchCollection.IsItemSelected)
                .Subscribe(_ => CurrentBranchCollection.SelectedItem = null);

            this.WhenAny(x => x.CurrentBranchCollection.IsItemSelected, x => x.Value)
                .Where(x => x && Branches.IsItemSelected)
                .Subscribe(_ => Branches.SelectedItem = null);

            filterTextSnapshot = this.WhenAny(x => x.FilterText, x => x.Value)
                .Throttle(TimeSpan.FromMilliseconds(100), RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.FilterTextSnapshot);

            // Descending on a bool puts true first. For example, a new "feature" entry followed by
            // "Main" and "dev" sorts as feature, dev, Main, because names compare
            // case-insensitively.
            IComparer<IOldBranchModel> comparer = OrderedComparer<IOldBranchModel>
                .OrderByDescending(x => x.IsToBeCreated)
                .ThenBy(x => x.Name, StringComparer.OrdinalIgnoreCase);
            BranchesCollectionView = Branches.Items.CreateDerivedCollection(
                b => b,
                FilterBranch,
                comparer.Compare);

            // FilterBranch also depends on IsPopupVisible, so both values trigger UpdateFilter.
            // The view cannot detect these changes itself because they are not item properties.
            this.WhenAny(
                    x => x.FilterTextSnapshot,
                    x => x.IsPopupVisible,
                    (x, y) => new { FilterText = x.Value, IsPopupVisible = y.Value })
                .Subscribe(x =>
                {
                    UpdateFilter(x.FilterText);
                });

            // CombineLatest emits nothing until both sources have produced a value, and the popup
            // source only passes true. So no refresh happens before the popup is first opened.
            // After that, every head change triggers a refresh even while the popup is hidden.
            IObservable<IList<Unit>> commands = Observable.CombineLatest(
                // When the head changes, we need to refresh our branch list
                this.WhenAny(x => x.repo.Head, x => x.Value).SelectUnit(),

                this.WhenAny(x => x.IsPopupVisible, x => x.Value).Where(x => x).SelectUnit());
            // Switch drops the previous refresh whenever a newer trigger arrives.
            commands.Select(x => RefreshBranches()).Switch().Subscribe();

            CheckoutBranch = ReactiveCommand.CreateAsyncObservable(parameter =>
            {
                // A model parameter is used directly, and anything else falls back to the selected
                // item. A string parameter replaces that fallback: it is matched by canonical name
                // first, then by short name. An unmatched string therefore yields null, which
                // OnCheckoutBranch treats as a no-op.
                var branch = (parameter as IOldBranchModel) ?? Branches.SelectedItem;

                var branchName = parameter as string;
                if (branchName != null)
                {
                    branch = Branches.Items.FirstOrDefault(b => b.CanonicalName == branchName) ??
                             Branches.Items.FirstOrDefault(b => b.Name == branchName);
                }
                return OnCheckoutBranch(branch);
            });
            CheckoutBranch.ThrownExceptions.Subscribe(ex => StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.BranchCheckoutFailed));

            // Enabled only while AddCreateBranchItem has decided that the current filter names a
            // branch worth creating.
            var createBranchCanExecute = this.WhenAny(x => x.IsCreatingNewBranch, x => x.Value);
            CreateBranch = ReactiveCommand.CreateAsyncObservable(createBranchCanExecute, _ => CreateBranchImpl());
            // Creation is carried out as a checkout, so its failures are reported with the
            // checkout-failure error type.
            CreateBranch.ThrownExceptions.Subscribe(ex => StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.BranchCheckoutFailed));

            Activator = new ViewModelActivator();
            // Runs on every non-null head independently of the popup, so CurrentBranch stays
            // current even before the list is first loaded.
            var refreshHead = this.WhenAny(x => x.repo.Head, x => x.Value)
                .WhereNotNull()
                .Select(_ => RefreshHead())
                .Switch();
            refreshHead.Subscribe();
        }

        public SelectionCollectionHelper<IOldBranchModel> Branches { get; set; }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "We'll fix this as we need to make changes.")]
        public IReactiveDerivedList<IOldBranchModel> BranchesCollectionView
        {
            get { return branchesCollectionView; }
            set { this.RaiseAndSetIfChanged(ref branchesCollectionView, value); }
        }

        string FilterTextSnapshot { get { return filterTextSnapshot.Value; } }

        public IOldBranchModel CurrentBranch
        {
            get { return currentBranch; }
            set { this.RaiseAndSetIfChanged(ref currentBranch, value); }
        }

        public SelectionCollectionHelper<IOldBranchModel> CurrentBranchCollection { get; set; }

        public string FilterText
        {
            get { return filterText; }
            set { this.RaiseAndSetIfChanged(ref filterText, value); }
        }

        public bool IsPopupVisible
        {
            get { return isPopupVisible; }
            set { this.RaiseAndSetIfChanged(ref isPopupVisible, value); }
        }

        public bool IsCreatingNewBranch
        {
            get { return isCreatingNewBranch; }
            private set { this.RaiseAndSetIfChanged(ref isCreatingNewBranch, value); }
        }

        public string NewBranchName
        {
            get { return newBranchName; }
            set { this.RaiseAndSetIfChanged(ref newBranchName, value); }
        }

        public ReactiveCommand<Unit> CreateBranch { get; private set; }

        void AddCreateBranchItem()
        {
            // The filter text is turned into a valid reference name before it is offered as a new
            // branch name.
            AddCreateBranchItem(FilterText != null ? GitClient.GetSafeReferenceName(FilterText) : null);
        }

        void AddCreateBranchItem(string safeBranchName)
        {
            // An empty or unusable name means there is nothing to create.
            if (string.IsNullOrEmpty(safeBranchName))
            {
                IsCreatingNewBranch = false;
                NewBranchName = null;
                return;
            }

            NewBranchName = safeBranchName;
            // If the filter leaves exactly one visible entry and it already has this name,
            // creation is not offered. The comparison is case-sensitive, so filter "Dev" with only
            // "dev" visible still offers creation.
            if (BranchesCollectionView.Count == 1 && BranchesCollectionView[0].Name == NewBranchName)
            {
                IsCreatingNewBranch = false;
                return;
            }

            IsCreatingNewBranch = true;
        }

        IObservable<Unit> CreateBranchImpl()
        {
            // For example, NewBranchName "fix-1" gives the canonical name "refs/heads/fix-1".
            var newBranch = new OldBranchModel(repo) { IsToBeCreated = true, Name = NewBranchName, CanonicalName = "refs/heads/" + NewBranchName };
            log.Info(CultureInfo.InvariantCulture, "Creating and checking out branch '{0}'", newBranch.CanonicalName);
            IsPopupVisible = false;
            return CheckoutBranchInternal(newBranch);
        }

        /// <summary>
        /// The checkout result is merged on the UI thread. Finally runs on success or failure, so
        /// detached-head entries and the filter are cleared either way. Missing-repository errors
        /// are turned into user errors at the end of the chain.
        /// </summary>
        IObservable<Unit> CheckoutBranchInternal(IOldBranchModel branch)
        {
            return git.CheckoutBranch(repo, branch)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(UpdateBranch)
                .Finally(() =>
                {
                    ClearDetachedHeads();
                    ClearFilter();
                })
                .ContinueAfter(() => repo.NewCommit.RefreshWorkingDirectory())
                .Do(_ =>
                {
                    usageTracker.IncrementBranchSwitchCount();
                })
                .CatchMissingRepositoryAndThrowUserError();
        }

        /// <summary>
        /// To-be-created entries show only while the popup is open and the filter is non-empty. The
        /// head is hidden while the popup is closed. Other entries match by case-insensitive
        /// substring: for example, "fe" matches "Feature/x", and an empty filter matches every
        /// entry.
        /// </summary>
        bool FilterBranch(IOldBranchModel item)
        {
            if (item.IsToBeCreated)
            {
                return IsPopupVisible && !String.IsNullOrEmpty(FilterTextSnapshot);
            }

            if (item.IsHead && !IsPopupVisible)
            {
                return false;
            }

            if (String.IsNullOrEmpty(FilterTextSnapshot) || item.Name.Contains(FilterTextSnapshot, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        public void ClearFilter()
        {
            // The check runs before the text is cleared, so the first call only empties the text
            // and a second call on empty text closes the popup.
            if (string.IsNullOrEmpty(FilterText))
            {
                IsPopupVisible = false;
            }

            FilterText = null;
        }

        void UpdateBranches(IReadOnlyList<IOldBranchModel> branches)
        {
            // Removing duplicate canonical names first keeps ToDictionary from throwing on
            // repeated keys.
            var branchesByCanonicalName = branches.Distinct(x => x.CanonicalName).ToDictionary(x => x.CanonicalName);
            branchesByCanonicalName.Values.ForEach(UpdateBranch);

            // Set default branch - HEAD is not necessarily the default branch
            if (!string.IsNullOrWhiteSpace(repo.Model.DefaultBranch))
            {
                // Matched by short name, not canonical name.
                var defaultBranch = branches.FirstOrDefault(x => x.Name == repo.Model.DefaultBranch);
                if (defaultBranch != null)
                {
                    defaultBranch.IsDefaultBranch = true;
                }
            }

            // Existing entries whose canonical name is absent from the fresh load are dropped, so
            // the list mirrors the repository.
            var missingBranches = Branches.Items.Where(x => !branchesByCanonicalName.ContainsKey(x.CanonicalName)).ToList();
            if (missingBranches.Any())
            {
                Branches.Items.RemoveAll(missingBranches);
            }
        }

        /// <summary>
        /// Replaces any existing entries with the same canonical name, so each name appears once
        /// after the call. More than one match is logged, with up to five entries. A head branch
        /// also becomes the only item in CurrentBranchCollection, and the previous CurrentBranch
        /// has its IsHead flag cleared.
        /// </summary>
        void UpdateBranch(IOldBranchModel branch)
        {
            if (branch == null) return;
            var found = Branches.Items.Where(x => x.CanonicalName == branch.CanonicalName).ToArray();
            if (found.Length > 1)
            {
                log.LogErrorWhenMoreThanOneItem(found.Take(5), b => b.LogInfo());
            }
            if (found.Length > 0)
            {
                Branches.Items.RemoveAll(found);
            }

            Branches.Items.Add(branch);

            if (branch.IsHead)
            {
                CurrentBranchCollection.Items.Clear();
                CurrentBranchCollection.Items.Add(branch);

                if (CurrentBranch != null)
                {
                    CurrentBranch.IsHead = false;
                }

                CurrentBranch = branch;
            }
        }

        public void ClearDetachedHeads()
        {
            // The list is materialized before removal so the collection is not modified while it
            // is being enumerated.
            Branches.Items.RemoveAll(Branches.Items.Where((IOldBranchModel b) => b.IsDetachedHead).ToList());
        }

        public IObservable<Unit> RefreshBranches()
        {
            // The operation is created through a key tied to this repository. Failures are caught
            // and turned into a single Unit before the final Do, so its completion branch runs in
            // both cases: it re-evaluates the create option and closes the profiling span.
            return ObservableEx.CurrentOrCreate(() =>
            {
                var span = Profiler.EnterSpan("Refreshing Branches for " + repo.Model.NameWithOwner, Importance.High);
                return git.LoadBranchesForRepo(repo)
                    .Select(x => x.ToList())
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(UpdateBranches)
                    .AsCompletion()
                    .Catch<Unit, Exception>(ex =>
                    {
                        log.Warn("Unable to refresh branches");
                        return Observable.Return(Unit.Default);
                    })
                    .Do(_ => { }, ex => span.Dispose(), () =>
                    {
                        AddCreateBranchItem();
                        span.Dispose();
                    });
            }, repo.GetThreadSynchronizationKey("RefreshBranches"));
        }

        IObservable<IOldBranchModel> RefreshHead()
        {
            // The span is opened when the method is called, outside the factory, and closed in
            // Finally after the create option is re-evaluated.
            var span = Profiler.EnterSpan("Refresh HEAD for " + repo.Model.NameWithOwner, Importance.High);

            return ObservableEx.CurrentOrCreate(() =>
            {
                return repo.Model.CreateConcurrentConnection(conn =>
                {
                    return conn.GetHead().Select(head => head.ToBranchModel(repo));
                }).ObserveOn(RxApp.MainThreadScheduler)
                .Do(UpdateBranch)
                .Finally(() => 
                {
                    AddCreateBranchItem();
                    span.Dispose();
                })
                .Catch<IOldBranchModel, Exception>(ex =>
                {
                    log.Warn("Error refreshing branches popover", ex);
                    // Errors become an empty sequence, so the Switch-ed subscription in the
                    // constructor does not end on a failure.
                    return Observable.Empty<IOldBranchModel>();
                });
            }, repo.GetThreadSynchronizationKey("RefreshHead"));
        }

        public ReactiveCommand<Unit> CheckoutBranch { get; private set; }

        IObservable<Unit> OnCheckoutBranch(IOldBranchModel branch)
        {
            // Checking out nothing, or the branch that is already head, completes immediately
            // without touching git.
            if (branch == null) return Observable.Return(Unit.Default);
            if (branch.IsHead) return Observable.Return(Unit.Default);

            // This changes the model itself; for example, "refs/heads/my branch" becomes
            // "refs/heads/my-branch".
            branch.CanonicalName = branch.CanonicalName.Replace(' ', '-');
            log.Info(CultureInfo.InvariantCulture, "Checking out branch '{0}'", branch.CanonicalName);
            IsPopupVisible = false;
            return CheckoutBranchInternal(branch);
        }

        void UpdateFilter(string filter)
        {
            // Reset forces FilterBranch to run again against the new snapshot and popup state.
            BranchesCollectionView.Reset();

            AddCreateBranchItem(filter != null
                ? GitClient.GetSafeReferenceName(filter)
                : null);

            // Prefers an entry whose name equals the filter, ignoring case. Otherwise it takes the
            // first existing branch ahead of any to-be-created entry; OrderBy is stable, so the
            // sorted view order is kept. For example, filter "dev" with "Dev" visible selects Dev.
            var selectedBranch = BranchesCollectionView.FirstOrDefault(a => string.Equals(a.Name, filter, StringComparison.OrdinalIgnoreCase))
                ?? BranchesCollectionView.OrderBy(b => b.IsToBeCreated).FirstOrDefault();
            Branches.SelectedItem = selectedBranch;
        }

        public ViewModelActivator Activator { get; private set; }
    }
}
