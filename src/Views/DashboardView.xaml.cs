/*
 * Code-behind for a WPF dashboard that wires an IDashboardViewModel to its controls with
 * ReactiveUI. The constructor follows the data context, times first content loading with a
 * profiler span, and inside WhenActivated registers bindings for panes, popups, clone progress and
 * options menus with the activation disposable so they end on deactivation. The source list column
 * follows SourceColumnWidth, which splitter drags update within a 100 to 300 clamp. Collapse and
 * expand changes become storyboard observables joined by Switch, so a newer change drops an
 * unfinished animation. Preview drag events send repository drops to the drop view model, and a
 * shield over the source list closes the current repository's popups.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.UI;
using GitHub.ViewModels;
using GitHub.Extensions.Reactive;
using GitHub.Views.Controls;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Diagnostics.CodeAnalysis;

namespace GitHub.Views
{
    public partial class DashboardView : IViewFor<IDashboardViewModel>
    {
        /// <summary>
        /// Stored as a dependency property so it can take part in WPF binding; it defaults to null
        /// until a data context arrives.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(IDashboardViewModel), typeof(DashboardView), new PropertyMetadata(null));

        /// <summary>
        /// Clamp bounds for splitter drags; the minimum is also put back as the column's MinWidth
        /// after an expand animation.
        /// </summary>
        private const int maximumSourceListWidth = 300;
        private const int minimumSourceListWidth = 100;

        /// <summary>
        /// Replaced by WireUpDragAndDrop on each activation and handed to the activation
        /// disposable, so the drag handlers are removed on deactivation.
        /// </summary>
        CompositeDisposable dragDropSubscriptions;

        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        public DashboardView()
        {
            InitializeComponent();

            // Any data context that is not an IDashboardViewModel sets ViewModel to null.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as IDashboardViewModel;

            AccessKeyManager.Register("a", addOrCreateButton);

            Loaded += (o, e) =>
            {
                // Each Loaded event opens a new span; it is disposed the first time
                // CurrentRepositoryViewModel is non-null, and Take(1) then ends that subscription.
                var span = Helpers.Profiler.EnterSpan("Dashboard loading content", Importance.High);
                this.WhenAny(
                    x => x.ViewModel.CurrentRepositoryViewModel,
                    x => x.Value)
                    .Where(x => x != null)
                    .Take(1)
                    .Subscribe(_ => span.Dispose());
            };

            // Clicking the shield that covers the view while a popup is open runs HidePopups with
            // no parameter.
            popupShield.MouseDown += (s, e) => ViewModel.HidePopups.Execute(null);

            // Every disposable passed to d is disposed when the view deactivates.
            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.SourceListViewModel, v => v.sourceList.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.CurrentRepositoryView, v => v.repositoryView.Content));
                d(this.OneWayBind(ViewModel, vm => vm.DropRepositoryViewModel, v => v.dragDropGrid.DataContext));
                // The repository view shows only when ShowRepositoryView is true, drag-in help is
                // hidden and the repository is not lost on disk; for example show true, drop
                // false, lost true gives false and hides it. StartWith(true) keeps it visible
                // until all three values arrive.
                d(this.WhenAny(
                        vm => vm.ViewModel.ShowRepositoryView,
                        vm => vm.ViewModel.DropRepositoryViewModel.IsShowingDragInReposHelp,
                        vm => vm.ViewModel.CurrentRepositoryViewModel.IsLostOnDisk,
                        (show, drop, lost) => show.Value && !drop.Value && !lost.Value)
                        .StartWith(true)
                        .BindTo(this, v => v.repositoryView.Visibility));

                d(this.OneWayBind(ViewModel, vm => vm.ShowRepositoryNotFoundView, v => v.repositoryNotFound.Visibility));
                d(this.OneWayBind(ViewModel, x => x.ShowNoRepositorySelectedView, v => v.noRepositorySelectedGrid.Visibility));
                d(this.OneWayBind(ViewModel, x => x.ShowNoRepositoryAvailableView, v => v.noRepositoryAvailableGrid.Visibility));
                // The shared no-repository pane is visible if any one of the four flags is true,
                // covering the loading, not-found, nothing-selected and none-available cases.
                d(this.WhenAny(
                    w => w.ViewModel.ShowNoRepositoryAvailableView,
                    x => x.ViewModel.IsLoadingRepositories,
                    y => y.ViewModel.ShowRepositoryNotFoundView,
                    z => z.ViewModel.ShowNoRepositorySelectedView,
                    (w, x, y, z) => w.Value || x.Value || y.Value || z.Value)
                    .BindTo(this, x => x.noRepositoryPane.Visibility));

                // Looked up once per activation; the subscription below starts and stops this one
                // instance.
                var animation = (Storyboard)Resources["NoRepositoriesIconAnimation"];

                d(this.WhenAny(x => x.ViewModel.IsAnimationRunning, x => x.Value)
                    .Subscribe(v =>
                    {
                        if (v)
                        {
                            animation.Begin();
                        }
                        else
                        {
                            animation.Stop();
                        }
                    }));

                // Width changes are skipped while collapsed, so the MaxWidth animations are not
                // fought. Throttle on the main thread scheduler means a quick run of splitter
                // updates sets the column width once, after 100 ms without a new value.
                d(this.WhenAny(v => v.ViewModel.SourceColumnWidth,
                        v => v.ViewModel.IsSourceListCollapsed,
                        (width, isCollapsed) => new { Width = width.Value, IsCollapsed = isCollapsed.Value })
                    .Where(x => !x.IsCollapsed)
                    .Throttle(TimeSpan.FromMilliseconds(100), RxApp.MainThreadScheduler)
                    .Subscribe(x => repositoryListColumn.Width = new GridLength(x.Width)));

                // Deltas pass only between DragStarted and DragCompleted; TakeUntil completes the
                // sequence at the end of a drag and Repeat resubscribes so the next drag is
                // tracked too.
                d(gridSplitter.Events().DragDelta
                    .SkipUntil(gridSplitter.Events().DragStarted)
                    .TakeUntil(gridSplitter.Events().DragCompleted)
                    .Repeat()
                    .Select(x => x.HorizontalChange)
                    .Subscribe(x =>
                    {
                        var result = ViewModel.SourceColumnWidth + x;
                        // A width of 280 dragged by +40 gives 320 and is clamped to 300; a width
                        // of 120 dragged by -50 gives 70 and is raised to 100.
                        result = Math.Min(maximumSourceListWidth, Math.Max(result, minimumSourceListWidth));
                        ViewModel.SourceColumnWidth = result;
                    }));

                // A change of current repository re-runs this step as well, so a newly shown
                // repository view model is given the current collapsed state.
                d(this.WhenAny(
                        v => v.ViewModel.IsSourceListCollapsed,
                        v => v.ViewModel.CurrentRepositoryViewModel,
                        (isCollapsed, viewModel) => new { IsCollapsed = isCollapsed.Value, Repository = viewModel.Value })
                    .Select(x =>
                    {
                        // Read before any animation runs; it is the starting MaxWidth for a
                        // collapse and the Width put back after an expand.
                        var currentWidth = ViewModel.SourceColumnWidth;

                        // Don't animate if we're already collapsed - we can't go any lower
                        if (x.IsCollapsed && repositoryListColumn.MaxWidth <= 0)
                        {
                            // With no repository this branch falls through to the empty result at
                            // the end; with one, only its flag is set.
                            if (x.Repository != null)
                            {
                                x.Repository.IsSourceListCollapsed = true;
                                return Observable.Return(Unit.Default);
                            }
                        }
                        else if (x.IsCollapsed)
                        {
                            // The column still has MaxWidth above zero, so it is animated shut
                            // from its current width.
                            return AnimateCollapsingSourceList(repositoryListColumn, currentWidth, x.Repository);
                        }
                        else if (repositoryListColumn.MaxWidth <= 0)
                        {
                            // Expanding only happens from a fully collapsed column; an already
                            // open column that is not collapsed falls through with nothing to do.
                            return AnimateExpandingSourceList(repositoryListColumn, currentWidth, x.Repository);
                        }

                        return Observable.Return(Unit.Default);
                    })
                    // When a new change to sourcelistcollapsed comes through, throw away any incomplete animations
                    .Switch()
                    .Subscribe());

                // Clearing the flag feeds the pipeline above, which runs the expand animation.
                d(expandSourceList.Events().Click.Subscribe(_ => ViewModel.IsSourceListCollapsed = false));

                d(EnableSourceListShield());

                // Two-way, so checking the toggle opens the popup and closing the popup from the
                // view model unchecks it.
                d(this.Bind(ViewModel, vm => vm.AddOrCreatePopupViewModel.IsShowing, v => v.addOrCreateButton.IsChecked));
                d(this.OneWayBind(ViewModel, vm => vm.AddOrCreatePopupViewModel.IsShowing, v => v.addOrCreatePopup.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.AddOrCreatePopupViewModel, v => v.addOrCreatePopup.DataContext));

                d(this.OneWayBind(ViewModel, vm => vm.ShowCloneProgressView, v => v.cloneProgress.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.CurrentRepositoryCloneProgressViewModel, v => v.cloneProgress.DataContext));

                // The clone progress control and the main options button both bind two-way to the
                // same IsPopupVisible, so either one toggles one shared popup state.
                d(this.Bind(ViewModel, vm => vm.OptionsMenuViewModel.IsPopupVisible, v => v.cloneProgress.optionsMenuButton.IsChecked));
                d(this.OneWayBind(ViewModel, vm => vm.OptionsMenuViewModel.IsPopupVisible, v => v.cloneProgress.optionsMenu.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.OptionsMenuViewModel, v => v.cloneProgress.optionsMenu.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.ShowOptionsButton, v => v.optionsMenuPanel.Visibility));
                d(this.Bind(ViewModel, vm => vm.OptionsMenuViewModel.IsPopupVisible, v => v.optionsMenuButton.IsChecked));
                d(this.OneWayBind(ViewModel, vm => vm.OptionsMenuViewModel.IsPopupVisible, v => v.optionsMenu.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.OptionsMenuViewModel, v => v.optionsMenu.DataContext));

                d(this.OneWayBind(ViewModel, vm => vm.IsPopupVisible, v => v.popupShield.Visibility));

                d(this.OneWayBind(ViewModel, vm => vm.RepositoryNotFoundViewModel, v => v.repositoryNotFound.ViewModel));
                d(this.OneWayBind(ViewModel, vm => vm.IsLoadingRepositories, v => v.loadingRepositoriesGrid.Visibility));
                // The source list is disabled while repositories load; the converter inverts the
                // flag.
                d(this.OneWayBind(ViewModel, vm => vm.IsLoadingRepositories, v => v.sourceList.IsEnabled, loading => !loading));

                // Must run before the next line, because it assigns the field that d receives.
                WireUpDragAndDrop();
                d(dragDropSubscriptions);
            });
        }

        /// <summary>
        /// MinWidth is zeroed first, or the 100 minimum would stop the column before MaxWidth
        /// reaches zero. The repository flag is set at once, not when the animation ends. MaxWidth
        /// runs from the given width to 0 over 300 ms with a cubic ease-out while the expand button
        /// is shown and faded in; the default HoldEnd fill keeps MaxWidth at 0 afterwards, which
        /// the MaxWidth &lt;= 0 checks in the constructor read.
        /// </summary>
        IObservable<Unit> AnimateCollapsingSourceList(ColumnDefinition column, double width, IRepositoryViewModel repository)
        {
            column.MinWidth = 0;

            if (repository != null)
                repository.IsSourceListCollapsed = true;

            var storyboard = new Storyboard();
            var time = new Duration(TimeSpan.FromMilliseconds(300));
            var cubicEase = new CubicEase { EasingMode = EasingMode.EaseOut };

            var columnAnimation = new DoubleAnimation
            {
                EasingFunction = cubicEase,
                Duration = time,
                From = width,
                To = 0d
            };
            Storyboard.SetTarget(columnAnimation, column);
            // The parenthesised path names ColumnDefinition.MaxWidth; Width itself is left alone
            // and is only capped.
            Storyboard.SetTargetProperty(columnAnimation, new PropertyPath("(ColumnDefinition.MaxWidth)"));


            expandSourceList.Visibility = Visibility.Visible;
            var buttonAnimation = new DoubleAnimation
            {
                EasingFunction = cubicEase,
                Duration = time,
                From = 0d,
                To = 100d
            };
            Storyboard.SetTarget(buttonAnimation, expandSourceList);
            Storyboard.SetTargetProperty(buttonAnimation, new PropertyPath("Opacity"));

            storyboard.Children.Add(columnAnimation);
            storyboard.Children.Add(buttonAnimation);

            return storyboard.AsObservable();
        }

        /// <summary>
        /// The expand button's opacity drops to zero at once (zero duration) while MaxWidth runs
        /// from 0 to 300 over 300 ms.
        /// </summary>
        IObservable<Unit> AnimateExpandingSourceList(ColumnDefinition column, double width, IRepositoryViewModel repository)
        {
            if (repository != null)
                repository.IsSourceListCollapsed = false;

            var storyboard = new Storyboard();
            var time = new Duration(TimeSpan.FromMilliseconds(300));
            var cubicEase = new CubicEase { EasingMode = EasingMode.EaseOut };

            var columnAnimation = new DoubleAnimation
            {
                EasingFunction = cubicEase,
                Duration = time,
                From = 0d,
                To = 300d
            };
            Storyboard.SetTarget(columnAnimation, column);
            Storyboard.SetTargetProperty(columnAnimation, new PropertyPath("(ColumnDefinition.MaxWidth)"));

            var buttonAnimation = new DoubleAnimation
            {
                EasingFunction = cubicEase,
                Duration = TimeSpan.Zero,
                From = 100d,
                To = 0d
            };
            Storyboard.SetTarget(buttonAnimation, expandSourceList);
            Storyboard.SetTargetProperty(buttonAnimation, new PropertyPath("Opacity"));

            storyboard.Children.Add(buttonAnimation);
            storyboard.Children.Add(columnAnimation);

            // When the storyboard observable emits, the 100 minimum is put back, Width is set to
            // the width captured before the animation, and the expand button is hidden.
            return storyboard.AsObservable().Do(_ =>
                {
                    column.MinWidth = minimumSourceListWidth;
                    column.Width = new GridLength(width);
                    expandSourceList.Visibility = Visibility.Collapsed;
                });
        }

        /// <summary>
        /// The drop view model is fetched at event time, so a replaced DropRepositoryViewModel is
        /// used. SelectMany lets each enter event's CanDrop answer arrive on its own; false answers
        /// are filtered out, leaving the event unhandled and its effects unchanged.
        /// </summary>
        void WireUpDragAndDrop()
        {
            dragDropSubscriptions = new CompositeDisposable();
            dragDropSubscriptions.Add(this.Events().PreviewDragEnter
                .SelectMany(e =>
                {
                    var dragDropViewModel = GetDropRepositoryViewModel();
                    return dragDropViewModel.CanDrop(e)
                        .Where(x => x)
                        .Select(_ => new { viewModel = dragDropViewModel, ev = e });
                })
                .Subscribe(x =>
                {
                    ViewModel.HidePopups.Execute(null);
                    x.viewModel.IsAnticipatingDrop = true;
                    // Captured here and released on leave or drop, which are the only places that
                    // release it.
                    CaptureMouse();
                    x.ev.Effects = DragDropEffects.Link;
                    x.ev.Handled = true;
                }));

            // Each drag-over event asks CanDrop again and marks a Link effect only when the answer
            // is true.
            dragDropSubscriptions.Add(this.Events().PreviewDragOver
                .SelectMany(e =>
                {
                    var viewModel = GetDropRepositoryViewModel();
                    return viewModel.CanDrop(e)
                        .Where(canDrop => canDrop)
                        .Select(x => e);
                })
                .Subscribe(e =>
                {
                    e.Effects = DragDropEffects.Link;
                    e.Handled = true;
                }));

            // Leave and drop are handled without a CanDrop check: anticipation is cleared or the
            // drop is passed on, and capture is released in both cases.
            dragDropSubscriptions.Add(this.Events().PreviewDragLeave.Subscribe(e =>
            {
                GetDropRepositoryViewModel().IsAnticipatingDrop = false;
                ReleaseMouseCapture();
                e.Handled = true;
            }));

            dragDropSubscriptions.Add(this.Events().PreviewDrop.Subscribe(e =>
            {
                GetDropRepositoryViewModel().OnDrop(e);
                ReleaseMouseCapture();
                e.Handled = true;
            }));
        }

        /// <summary>
        /// Switch follows IsPopupVisible of whichever repository view model is current, dropping
        /// the old one; a null repository gives false, so the shield collapses. Clicking the shield
        /// hides the current repository's popups and does nothing when there is none. Both
        /// subscriptions are returned in one disposable.
        /// </summary>
        IDisposable EnableSourceListShield()
        {
            var viewRemover = this
                .WhenAny(x => x.ViewModel.CurrentRepositoryViewModel, x => x.Value)
                .Select(vm => vm == null ? Observable.Return(false) : vm.WhenAny(x => x.IsPopupVisible, x => x.Value))
                .Switch()
                .Select(popupVisible => popupVisible ? Visibility.Visible : Visibility.Collapsed)
                .BindTo(this, x => x.sourceListShield.Visibility);

            var popupRemover = sourceListShield.Events().MouseDown
                .Select(x => ViewModel.CurrentRepositoryViewModel)
                .Where(x => x != null)
                .Subscribe(x => x.HidePopups.Execute(null));

            return new CompositeDisposable(viewRemover, popupRemover);
        }

        public IDashboardViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as IDashboardViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Objects that are not an IDashboardViewModel are stored as null.
        /// </summary>
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as IDashboardViewModel; }
        }

        /// <summary>
        /// Read fresh on each call instead of cached, so drag events always reach the current drop
        /// view model.
        /// </summary>
        IDropRepositoryViewModel GetDropRepositoryViewModel()
        {
            return ViewModel.DropRepositoryViewModel;
        }

        /// <summary>
        /// Setting the flag starts the collapse animation through the constructor's pipeline.
        /// </summary>
        private void CollapseSourceList_OnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.IsSourceListCollapsed = true;
        }
    }
}
