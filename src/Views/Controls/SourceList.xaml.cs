/*
 * Shows repositories in two lists, a full list and a filtered one, with a filter text box, and
 * binds them to an ISourceListViewModel through ReactiveUI once the control is activated. Each
 * repository collection from the view model is wrapped in a ListCollectionView. That view is
 * sorted by name, or by group and then name while groups are shown. Keyboard, mouse and
 * context-menu handlers move focus between the text box and the lists. Picking an entry from the
 * filtered list calls SelectRepository and then clears the filter. Which list is visible follows
 * IsFiltered, and every subscription is handed to the activation disposer, so it ends on
 * deactivation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.UI;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Legacy;
using ReactiveUI.Xaml;
using Disposable = System.Reactive.Disposables.Disposable;

namespace GitHub.Views.Controls
{
    public partial class SourceList : UserControl, IViewFor<ISourceListViewModel>
    {
        /// <summary>
        /// Registered as dependency properties so WhenAny can observe each replacement of a view
        /// and push it on to the matching list's ItemsSource.
        /// </summary>
        public static readonly DependencyProperty RepositoriesViewProperty = DependencyProperty.Register(nameof(RepositoriesView), typeof(ListCollectionView), typeof(SourceList));
        public static readonly DependencyProperty FilteredRepositoriesViewProperty = DependencyProperty.Register(nameof(FilteredRepositoriesView), typeof(ListCollectionView), typeof(SourceList));

        public ListCollectionView RepositoriesView
        {
            get { return (ListCollectionView)GetValue(RepositoriesViewProperty); }
            set { SetValue(RepositoriesViewProperty, value); }
        }

        public ListCollectionView FilteredRepositoriesView
        {
            get { return (ListCollectionView)GetValue(FilteredRepositoriesViewProperty); }
            set { SetValue(FilteredRepositoriesViewProperty, value); }
        }

        /// <summary>
        /// Default order is by Name, ignoring case with ordinal comparison, so "alpha" sorts before
        /// "Beta".
        /// </summary>
        static readonly IComparer<ISourceListRepositoryViewModel> defaultComparer = OrderedComparer<ISourceListRepositoryViewModel>.OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Grouped order sorts first by the numeric value of Group and then by name, so a group-0
        /// repository named "zeta" precedes a group-1 repository named "alpha".
        /// </summary>
        static readonly IComparer<ISourceListRepositoryViewModel> groupComparer =
            OrderedComparer<ISourceListRepositoryViewModel>.OrderBy(x => (int)x.Group)
                .ThenBy(x => x.Name, StringComparer.OrdinalIgnoreCase);

        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode", Justification = "!@!#!@$#!%")]
        public SourceList()
        {
            InitializeComponent();
            // Setting DataContext is enough to attach a view model; a DataContext of any other
            // type sets ViewModel to null.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as ISourceListViewModel;
            this.WhenActivated(d =>
            {
                d(this.Bind(ViewModel, vm => vm.FilterText, v => v.filterText.Text));
                d(this.Bind(ViewModel, vm => vm.SelectedRepositoryItem, v => v.repositoryList.SelectedItem));
                d(this.Bind(ViewModel, vm => vm.SelectedFilteredRepositoryItem, v => v.filteredRepositoryList.SelectedItem));
                // Each new Repositories or FilteredRepositories collection gets a fresh view with
                // the default name sort, and grouping is re-applied further below; the cast
                // requires the collection to implement IList.
                d(this.OneWayBind(ViewModel, vm => vm.Repositories, v => v.RepositoriesView, x => CreateRepositoriesView((IList)x)));
                d(this.OneWayBind(ViewModel, vm => vm.FilteredRepositories, v => v.FilteredRepositoriesView, x => CreateRepositoriesView((IList)x)));
                // The filter box stays disabled while there are no repositories, e.g. Count 0
                // gives false.
                d(this.OneWayBind(ViewModel, vm => vm.Repositories.Count, v => v.filterText.IsEnabled, c => c > 0));
                d(this.WhenAny(x => x.RepositoriesView, x => x.Value)
                    .BindTo(this, x => x.repositoryList.ItemsSource));

                d(this.WhenAny(x => x.FilteredRepositoriesView, x => x.Value)
                    .BindTo(this, x => x.filteredRepositoryList.ItemsSource));

                // While filtered, the filtered view's current item follows the full-list
                // selection; nothing happens when IsFiltered is false.
                d(this.WhenAny(x => x.ViewModel.SelectedRepositoryItem, x => x.ViewModel.IsFiltered, (x, y) =>
                        new { SelectedRepositoryItem = x.Value, IsFiltered = y.Value })
                    .Where(x => x.IsFiltered)
                    .Subscribe(x =>
                    {
                        FilteredRepositoriesView.MoveCurrentTo(x.SelectedRepositoryItem);
                    }));

                // Inverse makes the full list visible only when not filtered, while the filtered
                // list below uses the plain mapping, so exactly one list is shown.
                d(this.OneWayBind(ViewModel, vm => vm.IsFiltered,
                    v => v.repositoryList.Visibility, BooleanToVisibilityHint.Inverse));
                d(this.OneWayBind(ViewModel, vm => vm.IsFiltered,
                    v => v.filteredRepositoryList.Visibility));

                // On each refresh signal both views are refreshed in turn; a view that has not
                // been created yet is null and is skipped.
                d(this.WhenAnyObservable(x => x.ViewModel.RefreshRepositoriesSignal)
                        .Select(_ => new ListCollectionView[] { RepositoriesView, FilteredRepositoriesView }.ToObservable())
                        .Concat()
                        .WhereNotNull()
                        .Subscribe(x => x.Refresh()));

                // Grouping is applied again whenever either view is replaced or ShowGroups
                // changes, because a freshly created view starts with the ungrouped name sort.
                d(this.WhenAny(x => x.RepositoriesView, x => x.ViewModel.ShowGroups, (x, y) => Tuple.Create(x, y))
                    .Merge(this.WhenAny(x => x.FilteredRepositoriesView, x => x.ViewModel.ShowGroups, (x, y) => Tuple.Create(x, y)))
                    .Subscribe(x => ToggleViewGrouping(x.Item1.Value, x.Item2.Value)));

                // Each focus request moves keyboard focus into the filter box; the inner results
                // are flattened and discarded.
                d(this.WhenAnyObservable(x => x.ViewModel.FocusFilterTextCommand)
                    .SelectMany(_ => filterText.TryMoveFocus(FocusNavigationDirection.First))
                    .Subscribe());

                WireUpKeyboardNavigation(d);
                WireUpMouseEvents(d);
                WireUpContextMenu(d);
            });
        }

        /// <summary>
        /// If item containers already exist, bringing the selection into view is queued at Render
        /// priority; otherwise it waits for the generator to finish.
        /// </summary>
        void ListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lb = sender as ListBox;
            if (lb == null)
            {
                return;
            }

            // Can't call bringintoview while the list is changing. Instead, register for the
            // (very likely) callback after the list has been updated
            if (lb.ItemContainerGenerator.Status ==
                System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(DelayedBringIntoView));
            }
            else
                lb.ItemContainerGenerator.StatusChanged += ItemContainerGeneratorStatusChanged;
        }

        /// <summary>
        /// Unsubscribes itself on the first ContainersGenerated status so the delayed scroll is
        /// queued once per wait.
        /// </summary>
        void ItemContainerGeneratorStatusChanged(object sender, EventArgs e)
        {
            if (repositoryList.ItemContainerGenerator.Status ==
                System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                repositoryList.ItemContainerGenerator.StatusChanged -= ItemContainerGeneratorStatusChanged;
                Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(DelayedBringIntoView));
            }
        }

        /// <summary>
        /// ContainerFromItem returns null when nothing is selected or the row has no container, and
        /// then no scrolling happens.
        /// </summary>
        void DelayedBringIntoView()
        {
            var lbi = repositoryList.ItemContainerGenerator.ContainerFromItem(repositoryList.SelectedItem) as ListBoxItem;
            if (lbi != null)
            {
                lbi.BringIntoView();
            }
        }

        /// <summary>
        /// FakeNonGenericComparer adapts the generic comparer for CustomSort, which takes a
        /// non-generic IComparer.
        /// </summary>
        static ListCollectionView CreateRepositoriesView(IList repositories)
        {
            return new ListCollectionView(repositories)
            {
                CustomSort = FakeNonGenericComparer.From(defaultComparer),
            };
        }

        public ISourceListViewModel ViewModel
        {
            get
            {
                return GetValue(ViewModelProperty) as ISourceListViewModel;
            }
            set
            {
                SetValue(ViewModelProperty, value);
            }
        }

        // Using a DependencyProperty as the backing store for ViewModel.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(ISourceListViewModel), typeof(SourceList), new PropertyMetadata(null));

        /// <summary>
        /// Explicit IViewFor implementation; a value of another type becomes null.
        /// </summary>
        object ReactiveUI.IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as ISourceListViewModel; }
        }

        void WireUpKeyboardNavigation(Action<IDisposable> d)
        {
            // Pressing Down in the filter box moves focus into whichever list is visible, but only
            // if that list's view has items.
            d(filterText.Events().PreviewKeyDown
                .Where(x => x.Key == Key.Down)
                .Select(x => new
                {
                    EventArgs = x,
                    IsFiltered = ViewModel.IsFiltered,
                    CollectionView = ViewModel.IsFiltered ? FilteredRepositoriesView : RepositoriesView,
                    ListBox = ViewModel.IsFiltered ? filteredRepositoryList : repositoryList,
                })
                .Where(x => x.CollectionView.Count > 0)
                .Subscribe(x =>
                {
                    // In filtered mode focus always starts at the first match; in the full list
                    // the current item is kept unless there is none.
                    if (x.CollectionView.CurrentItem == null || x.IsFiltered)
                        x.CollectionView.MoveCurrentToFirst();

                    // The container can be null if the row has not been generated; focus then
                    // stays put, but the key is still marked handled.
                    var focusMe = (ListBoxItem)x.ListBox.ItemContainerGenerator.ContainerFromItem(x.CollectionView.CurrentItem);
                    if (focusMe != null)
                        focusMe.Focus();

                    x.EventArgs.Handled = true;
                }));

            var repositoryListEvents = Observable.Merge(repositoryList.Events().PreviewKeyDown, filteredRepositoryList.Events().PreviewKeyDown);
            // Pressing Up on the first row of either list returns focus to the filter box; on
            // other rows the ListBox handles the key normally.
            d(repositoryListEvents
                .Where(e => e.Key == Key.Up)
                .Subscribe(x =>
                {
                    // The event's source is the focused row, so the list is the one holding focus.
                    var lb = repositoryList.IsKeyboardFocusWithin ? repositoryList : filteredRepositoryList;
                    if (lb.SelectedIndex == 0)
                    {
                        filterText.Focus();
                        x.Handled = true;
                    }
                }));

            d(filteredRepositoryList.Events().PreviewKeyDown
                .Where(x => x.Key == Key.Return || x.Key == Key.Escape)
                .Subscribe(x =>
                {
                    // The filtered selection is captured before the filter is cleared. The chosen
                    // item is only selected again when it differs from the current selection.
                    var chosen = ViewModel.SelectedFilteredRepositoryItem;
                    ViewModel.ClearFilterCommand.Execute(null);
                    if (chosen != null
                            && chosen != ViewModel.SelectedRepositoryItem)
                    {
                        ViewModel.SelectRepository(chosen.Model);
                    }
                    x.Handled = true;
                }));

            // Return in a non-empty filter box selects the first repository in the filtered view's
            // current sort order. For example, with the name sort, "gist" comes before "Git". With
            // empty text the key is not handled here.
            d(filterText.Events().PreviewKeyDown
                .Where(x => x.Key == Key.Return)
                .Where(_ => !string.IsNullOrEmpty(filterText.Text))
                .Subscribe(x =>
                {
                    if (FilteredRepositoriesView.Count > 0)
                    {
                        var repo = FilteredRepositoriesView.OfType<ISourceListRepositoryViewModel>().FirstOrDefault();
                        if (repo != null)
                        {
                            ViewModel.SelectRepository(repo.Model);
                        }
                    }

                    // The filter is cleared even when nothing matched, so Return always leaves
                    // filtered mode.
                    ViewModel.ClearFilterCommand.TryExecute();
                    x.Handled = true;
                }));

        }

        void WireUpMouseEvents(Action<IDisposable> d)
        {
            // Clicking in the filtered list selects the repository and clears the filter only when
            // the clicked item differs from the current selection; the click is marked handled
            // either way.
            d(filteredRepositoryList.Events().MouseLeftButtonUp
                .Subscribe(x =>
                {
                    if (ViewModel.SelectedFilteredRepositoryItem != null
                            && ViewModel.SelectedFilteredRepositoryItem != ViewModel.SelectedRepositoryItem)
                    {
                        ViewModel.SelectRepository(ViewModel.SelectedFilteredRepositoryItem.Model);
                        ViewModel.ClearFilterCommand.TryExecute();
                    }
                    x.Handled = true;
                }));
        }

        void WireUpContextMenu(Action<IDisposable> d)
        {
            // Before either list's context menu opens, the list's selected item is stored on the
            // context-menu view model; a selection that is not a repository view model stores
            // null.
            var contextMenuHandler = new ContextMenuEventHandler((s, e) =>
                ViewModel.ContextMenu.SelectedRepositoryViewModel = ((Selector)s).SelectedItem as ISourceListRepositoryViewModel);

            repositoryList.ContextMenuOpening += contextMenuHandler;
            filteredRepositoryList.ContextMenuOpening += contextMenuHandler;
            // The same delegate instance is kept so it can be detached from both lists on
            // deactivation.
            d(Disposable.Create(() =>
            {
                repositoryList.ContextMenuOpening -= contextMenuHandler;
                filteredRepositoryList.ContextMenuOpening -= contextMenuHandler;
            }));
        }

        /// <summary>
        /// Groups items by the string form of their Group value. NamesMatch uses ordinal string
        /// equality, so both arguments must be strings or the casts throw.
        /// </summary>
        class SourceListGroupDescription : GroupDescription
        {
            public override object GroupNameFromItem(object item, int level, System.Globalization.CultureInfo culture)
            {
                return ((ISourceListRepositoryViewModel)item).Group.ToString();
            }

            public override bool NamesMatch(object groupName, object itemName)
            {
                return string.Equals((string)groupName, (string)itemName);
            }
        }

        /// <summary>
        /// A null view is ignored. Turning groups on adds one group description and the group sort
        /// only if the view is not already grouped, so repeated true values do not stack
        /// descriptions. Turning groups off removes the descriptions and restores the name sort.
        /// </summary>
        static void ToggleViewGrouping(ListCollectionView view, bool shouldShowGroups)
        {
            if (view == null)
                return;

            var isGrouped = view.GroupDescriptions.Count > 0;

            if (shouldShowGroups && !isGrouped)
            {
                view.GroupDescriptions.Add(new SourceListGroupDescription());
                view.CustomSort = FakeNonGenericComparer.From(groupComparer);
            }
            else if (!shouldShowGroups)
            {
                if (isGrouped)
                {
                    view.GroupDescriptions.Clear();
                    view.CustomSort = FakeNonGenericComparer.From(defaultComparer);
                }
            }
        }
    }
}
