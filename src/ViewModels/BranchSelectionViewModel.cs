/*
 * Drives a branch picker popup: it loads a repository's local branches over a concurrent
 * connection, groups them as default, recent or normal, and exposes a text-filtered view for
 * binding. Two selection slots are kept: SelectedBranchViewModelImmediate follows the tentative
 * pick, while SelectedBranchViewModel and the derived SelectedBranch change only when Accept runs
 * or ResetSelection commits. Loading is triggered once the view is activated and the popup is
 * visible with RefreshWhenShown set. It can run only while the repository is not cloning, has a
 * local copy, is not lost on disk, and the supplied prerequisites report true. After each load the
 * earlier pick is found again by name, or the default selection rule is applied.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Api;
using GitHub.Extensions;
using ReactiveUI;
using System.ComponentModel.Composition;
using GitHub.Models;
using System.Windows;
using System.Collections.Generic;
using System.Linq;

namespace GitHub.ViewModels
{
    public class BranchSelectionViewModel : ReactiveObject, IBranchSelectionViewModel
    {
        static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        IRepositoryModel repositoryModel;
        readonly ObservableAsPropertyHelper<bool> isRefreshing;
        string filterText;
        readonly ObservableAsPropertyHelper<IBranchModel> selectedBranch;
        IBranchViewModel selectedBranchViewModel;
        /// <summary>
        /// Tentative pick bound to the list; Accept and ResetSelection copy it into
        /// selectedBranchViewModel.
        /// </summary>
        IBranchViewModel selectedBranchViewModelImmediate;
        bool isPopupVisible;
        readonly ReactiveList<IBranchViewModel> branches = new ReactiveList<IBranchViewModel>();
        BranchSelection defaultSelection = BranchSelection.DefaultBranch;
        /// <summary>
        /// Starts true so the first showing of the popup triggers a load.
        /// </summary>
        bool refreshWhenShown = true;
        bool allowSelectingDetachedHead;
        bool allowSelectingHead;

        public BranchSelectionViewModel(IRepositoryModel repositoryModel, IObservable<bool> prerequisitesAvailable)
        {
            RepositoryModel = repositoryModel;

            // Emits again whenever any of the three properties changes; for example cloning false,
            // hasLocal true and isLostOnDisk false yields true.
            var repoIsNotCloningAndHasLocal = this.WhenAny(x => x.RepositoryModel.IsCloning, x => x.RepositoryModel.HasLocal,
                x => x.RepositoryModel.IsLostOnDisk,
                (cloning, hasLocal, isLostOnDisk) =>
                    !cloning.Value && hasLocal.Value && !isLostOnDisk.Value);

            // CombineLatest emits nothing until prerequisitesAvailable has produced at least one
            // value, and afterwards requires both sides to be true.
            var repoValid = repoIsNotCloningAndHasLocal.CombineLatest(prerequisitesAvailable, (valid, prereqs) => valid && prereqs);

            Activator = new ViewModelActivator();

            RefreshBranches = ReactiveCommand.CreateAsyncObservable(repoValid, _ => RefreshBranchesImpl());
            // Cancel drops the tentative pick and applies the default rule, which also commits it,
            // because ResetSelection writes both slots.
            Cancel = ReactiveCommand.CreateAsyncObservable(_ =>
            {
                IsPopupVisible = false;
                FilterText = "";
                ResetSelection();
                return Observable.Return(Unit.Default);
            });
            // Only a non-null tentative pick is committed; with nothing picked, the previously
            // committed branch stays.
            Accept = ReactiveCommand.CreateAsyncObservable(_ =>
            {
                if (selectedBranchViewModelImmediate != null)
                    SelectedBranchViewModel = SelectedBranchViewModelImmediate;
                IsPopupVisible = false;
                FilterText = "";
                return Observable.Return(Unit.Default);
            });

            // True while RefreshBranches is executing, false before the first run.
            isRefreshing = RefreshBranches.IsExecuting.ToProperty(this, x => x.IsRefreshing, false);

            // Edits that differ only in case are ignored, and bursts of typing are collapsed to
            // the last value after 100 ms of quiet on the main thread, so the filter is re-run
            // once per pause.
            var filterTextChanged = this.WhenAny(x => x.FilterText, x => x.Value)
                .DistinctUntilChanged(StringComparer.OrdinalIgnoreCase)
                .Throttle(TimeSpan.FromMilliseconds(100), RxApp.MainThreadScheduler);

            // Live view of branches, re-filtered on source changes and on each filterTextChanged
            // signal; the null orderer keeps source order.
            Branches = branches.CreateDerivedCollection(branch => branch, FilterBranch, null, filterTextChanged);

            // Follows the committed view model's Model, null when nothing is committed.
            selectedBranch = this.WhenAny(x => x.SelectedBranchViewModel, x => x.Value != null ? x.Value.Model : null).ToProperty(this, x => x.SelectedBranch);

            this.WhenActivated(d =>
            {
                // Emits only when both flags are true; false values are dropped, so hiding the
                // popup triggers nothing, and the subscription is disposed on deactivation through
                // d.
                var shown = this.WhenAny(x => x.IsPopupVisible, x => x.RefreshWhenShown, (x, y) => y.Value && x.Value)
                    .Where(x => x);
                d(shown.Subscribe(x => RefreshBranches.TryExecute()));
            });
        }

        public ViewModelActivator Activator { get; set; }

        IRepositoryModel RepositoryModel
        {
            get { return repositoryModel; }
            set { this.RaiseAndSetIfChanged(ref repositoryModel, value); }
        }

        public IReactiveDerivedList<IBranchViewModel> Branches { get; private set; }

        public ReactiveCommand<Unit> RefreshBranches { get; private set; }

        public ReactiveCommand<Unit> Accept { get; private set; }

        public ReactiveCommand<Unit> Cancel { get; private set; }

        public ReactiveCommand<Unit> ClearFilter { get; private set; }

        public bool IsRefreshing { get { return isRefreshing.Value; } }

        public string FilterText
        {
            get { return filterText; }
            set { this.RaiseAndSetIfChanged(ref filterText, value); }
        }
        public IBranchModel SelectedBranch { get { return selectedBranch.Value; } }

        public IBranchViewModel SelectedBranchViewModel
        {
            get { return selectedBranchViewModel; }
            private set { this.RaiseAndSetIfChanged(ref selectedBranchViewModel, value); }
        }
        public IBranchViewModel SelectedBranchViewModelImmediate
        {
            get { return selectedBranchViewModelImmediate; }
            set { this.RaiseAndSetIfChanged(ref selectedBranchViewModelImmediate, value); }
        }

        public bool IsPopupVisible
        {
            get { return isPopupVisible; }
            set { this.RaiseAndSetIfChanged(ref isPopupVisible, value); }
        }

        public BranchSelection DefaultSelection
        {
            get { return defaultSelection; }
            set { this.RaiseAndSetIfChanged(ref defaultSelection, value); }
        }

        public bool RefreshWhenShown
        {
            get { return refreshWhenShown; }
            set { this.RaiseAndSetIfChanged(ref refreshWhenShown, value); }
        }

        public bool AllowSelectingDetachedHead
        {
            get { return allowSelectingDetachedHead; }
            set { this.RaiseAndSetIfChanged(ref allowSelectingDetachedHead, value); }
        }

        public bool AllowSelectingHead
        {
            get { return allowSelectingHead; }
            set { this.RaiseAndSetIfChanged(ref allowSelectingHead, value); }
        }

        IObservable<Unit> RefreshBranchesImpl()
        {
            // Defer postpones reading repositoryModel until subscription, which the SubscribeOn
            // below moves to the task pool; ObserveOn brings results back to the main thread
            // before the lists are touched.
            return Observable.Defer(() =>
            {
                // When Head is not yet known it is refreshed first, and ContinueAfter opens the
                // connection only after that completes.
                var ensureHeadRefreshed = repositoryModel.Head == null ? repositoryModel.RefreshHead().AsCompletion() : Observable.Return(Unit.Default);

                return ensureHeadRefreshed.ContinueAfter(() => repositoryModel.CreateConcurrentConnection(conn =>
                {
                    // A branch is marked default when its FriendlyName equals DefaultBranch under
                    // ordinal, case-sensitive comparison, so "Main" does not match "main".
                    var localBranchesObs = conn.GetBranches()
                        .SelectMany(b => b)
                        .Select(b => new BranchModel(b, repositoryModel.UpstreamRemoteName,
                            String.Equals(repositoryModel.DefaultBranch, b.FriendlyName, StringComparison.Ordinal)))
                        .ToReadOnlyList();

                    // Only the first five recent branch names are taken, so a branch counts as
                    // Recent only if it is among those five; any others fall into BranchGroup.Normal.
                    var orderedRecentTen = conn.GetRecentBranchNames().Take(5).ToList();
                    var local = localBranchesObs;
                    // Waits until all three streams have emitted; any later emission rebuilds the
                    // whole list.
                    var recents = Observable.CombineLatest(local,
                        orderedRecentTen,
                        conn.GetHeadModel(repositoryModel),
                        (allBranches, recentBranchNames, head) =>
                        {
                            var items = allBranches.Select(branch =>
                            {
                                // Default takes precedence, so a default branch that also appears
                                // among the recent names stays in BranchGroup.DefaultBranch.
                                var group = branch.IsDefaultBranch
                                    ? BranchGroup.DefaultBranch
                                    : recentBranchNames.Contains(branch.Name)
                                        ? BranchGroup.Recent
                                        : BranchGroup.Normal;

                                // A missing timestamp becomes DateTimeOffset.MinValue below.
                                var time = conn.GetTimestampForCommit(branch.TipSha).Wait();

                                // Marked current only when head is not detached and the canonical
                                // names match.
                                return new BranchViewModel(branch,
                                    group,
                                    !head.IsDetached && head.Branch.CanonicalName == branch.CanonicalName,
                                    time ?? DateTimeOffset.MinValue);
                            }).ToList();

                            // The detached head entry is appended only when allowed, grouped as
                            // Recent, flagged current and given no timestamp.
                            if (AllowSelectingDetachedHead && head.IsDetached)
                            {
                                items.Add(new BranchViewModel(new DetachedHeadBranchModel(head.TipSha), BranchGroup.Recent, true, null));
                            }

                            return items;
                        });

                    return recents;
                }))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(viewModels => 
                {
                    // Suppression makes the clear and refill reach the derived list as one reset
                    // rather than item by item.
                    using (branches.SuppressChangeNotifications())
                    {
                        branches.Clear();
                        branches.AddRange(viewModels);
                    }

                    // The committed pick is matched by name in the filtered Branches, so a pick
                    // hidden by the current filter text leaves the tentative slot null.
                    var currentlySelected = SelectedBranchViewModel;
                    if (currentlySelected != null)
                        SelectedBranchViewModelImmediate = Branches.FirstOrDefault(b => b.Model.Name == currentlySelected.Model.Name);

                    // With no earlier pick, or when AllowSelectingHead is set, the default rule
                    // overrides the name match and commits.
                    if (currentlySelected == null || AllowSelectingHead)
                    {
                        ResetSelection();
                    }
                })
                .AsCompletion();
            })
            .CatchMissingRepositoryAndThrowUserError()
            .Catch<Unit, Exception>(ex =>
            {
                // Any exception reaching here is logged and swallowed, so the command completes
                // without an error.
                log.Warn("Couldn't refresh branches", ex);
                return Observable.Empty<Unit>();
            })
            .SubscribeOn(RxApp.TaskpoolScheduler);
        }

        /// <summary>
        /// Writes the tentative slot by the DefaultSelection rule and then commits it.
        /// </summary>
        void ResetSelection()
        {
            if (DefaultSelection == BranchSelection.Head)
            {
                // In Head mode the current branch is chosen, which is null when no entry
                // is marked current.
                SelectedBranchViewModelImmediate = branches.FirstOrDefault(b => b.IsCurrent);
            }
            else
            {
                if (!String.IsNullOrWhiteSpace(RepositoryModel.UpstreamDefaultBranch))
                {
                    // For owner "octo" and upstream default "master" the name sought is
                    // "octo/master", looked up among the filtered Branches.
                    var upstreamDisplayName = string.Format(CultureInfo.InvariantCulture,
                        "{0}/{1}", RepositoryModel.UpstreamCloneUrl.Owner, RepositoryModel.UpstreamDefaultBranch);
                    var upstreamDefault = Branches.FirstOrDefault(b => b.Model.DisplayName == upstreamDisplayName);
                    if (upstreamDefault != null)
                        SelectedBranchViewModelImmediate = upstreamDefault;
                    else
                        SelectedBranchViewModelImmediate = branches.FirstOrDefault(b => b.Group == BranchGroup.DefaultBranch);
                }
                else
                {
                    SelectedBranchViewModelImmediate = branches.FirstOrDefault(b => b.Group == BranchGroup.DefaultBranch);
                }
            }

            SelectedBranchViewModel = SelectedBranchViewModelImmediate;
        }

        /// <summary>
        /// Nothing happens until subscription; matching is by exact DisplayName among the filtered
        /// branches, and no match leaves the tentative slot null, so Accept keeps the prior commit.
        /// </summary>
        public IObservable<Unit> SelectBranch(string branchDisplayName)
        {
            return Observable.Defer(() =>
            {
                SelectedBranchViewModelImmediate = Branches.FirstOrDefault(x => x.Model.DisplayName == branchDisplayName);
                return Accept.ExecuteAsync();
            });
        }

        /// <summary>
        /// Applies the default rule on subscription and then runs Accept to close the popup and
        /// clear the filter.
        /// </summary>
        public IObservable<Unit> SelectDefault()
        {
            return Observable.Defer(() =>
            {
                ResetSelection();
                return Accept.ExecuteAsync();
            });
        }

        bool FilterBranch(IBranchViewModel branchModel)
        {
            if (String.IsNullOrWhiteSpace(FilterText)) return true;
            // A blank or whitespace filter shows every branch; otherwise the filter matches
            // case-insensitive substrings of Name, so "FEAT" matches "feature/x".
            return !(branchModel.Model.Name.IndexOf(FilterText ?? "", StringComparison.OrdinalIgnoreCase) == -1);
        }
    }
}
