/*
 * Binds a BrowseRepositoriesAccountViewModel to the repository list, the filter box and the status
 * panes while the control is activated, and registers every subscription with the activation
 * callback so all of them are released together. ViewModel is a dependency property that follows
 * DataContext. The clone pane and the no-repositories pane combine the live repository count with
 * view-model flags, while the other panes bind directly to view-model properties. Keyboard
 * handlers move focus between the filter box and the list. A context-menu handler copies the list
 * selection into the view model's context menu before the menu opens.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GitHub.UI;
using GitHub.ViewModels;
using ReactiveUI;
using System.Collections.Generic;
using System.Windows.Input;
using GitHub.Extensions;
using GitHub.UI.Helpers;
using Task = System.Threading.Tasks.Task;

namespace GitHub.Views.Controls
{
    /// <summary>
    /// Interaction logic for BrowseRepositoriesList.xaml
    /// </summary>
    public partial class BrowseRepositoriesList : UserControl, IViewFor<BrowseRepositoriesAccountViewModel>
    {
        public BrowseRepositoriesList()
        {
            InitializeComponent();
            // A DataContext of any other type sets ViewModel to null.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as BrowseRepositoriesAccountViewModel;
            // Everything passed to d is disposed on deactivation, so handlers on the list, the
            // filter box and the view model end with the activation.
            this.WhenActivated(d =>
            {
                // The null-conditional means a null view model sets ItemsSource to null, which
                // empties the list.
                d(this.WhenAny(x => x.ViewModel, x => x.Value?.FilteredRepositories).BindTo(this, x => x.repositoryList.ItemsSource));
                // Each view model's CountChanged replaces the previous one when ViewModel changes,
                // so only the current view model's count changes drive the panes. StartWith seeds
                // the current count so the panes get a value before the first change.
                var repositoriesExist = this.WhenAny(x => x.ViewModel, x => x.Value)
                    .WhereNotNull()
                    .Select(x => x.Repositories.CountChanged.StartWith(x.Repositories.Count))
                    .Switch()
                    .Select(x => x > 0);
                // CombineLatest emits only after each source has produced a value, and
                // repositoriesExist waits for a non-null view model. The clone pane shows only
                // when the count is above zero and ShowCloneRepositoryPane is true.
                d(Observable.CombineLatest(
                    repositoriesExist,
                    this.WhenAny(x => x.ViewModel.ShowCloneRepositoryPane, x => x.Value),
                    (exists, show) => exists && show)
                    .BindTo(this, v => v.cloneRepositoryPane.Visibility, () => false));
                // The pane shows only when no repositories exist and the view model is neither
                // loading nor failed, so it does not appear alongside the spinner or the failure
                // pane. For example, a count of 0 with IsLoading false and LoadingFailed false
                // gives true, but LoadingFailed true gives false.
                d(Observable.CombineLatest(
                    repositoriesExist,
                    this.WhenAny(x => x.ViewModel.IsLoading, x => x.Value),
                    this.WhenAny(x => x.ViewModel.LoadingFailed, x => x.Value),
                    (exists, loading, failed) => !exists && !loading && !failed)
                    .BindTo(this, v => v.noRepostioriesFoundPane.Visibility, () => false));
                d(this.OneWayBind(ViewModel, vm => vm.ShowRepositoriesList, v => v.repositoriesListPane.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.ShowListProgressSpinner, v => v.repositoriesLoadingPane.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.ShowLoadFailedInfo, v => v.loadingRepositoresFailedPane.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.ShowRepositoryAlreadyClonedPane, v => v.repositoryAlreadyClonedPane.Visibility));
                d(this.BindCommand(ViewModel, vm => vm.LoadRepositoriesCommand, v => v.retryLoadButton));
                // This is a two-way binding, so a selection in the list updates SelectedRepository
                // and a change in the view model moves the list selection.
                d(this.Bind(ViewModel, vm => vm.SelectedRepository, v => v.repositoryList.SelectedItem));
                d(this.OneWayBind(ViewModel, vm => vm.FilterTextIsEnabled, v => v.filterText.IsEnabled));
                d(this.Bind(ViewModel, vm => vm.FilterText, v => v.filterText.Text));
                d(this.OneWayBind(ViewModel, vm => vm.CloneButtonRepoNameText, v => v.cloneButtonRepoName.Text));
                d(this.OneWayBind(ViewModel, vm => vm.EmphasisCloneRepoNameText, v => v.cloneButtonRepoName.FontWeight, emphasis =>
                    emphasis ? FontWeights.Bold : FontWeights.Normal));
                d(this.BindCommand(ViewModel, vm => vm.CloneSelectedRepositoryCommand, v => v.cloneRepoButton));
                // A double-click anywhere on the list runs the clone command on whatever
                // repository is currently selected.
                d(repositoryList.Events().MouseDoubleClick
                   .InvokeCommand(this, x => x.ViewModel.CloneSelectedRepositoryCommand));
                // RegisterKeyboardShortcuts is an iterator, so each handler is subscribed only as
                // this loop reaches it, and is handed straight to d.
                foreach (var disposable in RegisterKeyboardShortcuts())
                {
                    d(disposable);
                }
                WireUpContextMenu(d);
            });
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(
                "ViewModel",
                typeof(BrowseRepositoriesAccountViewModel),
                typeof(BrowseRepositoriesList),
                new PropertyMetadata(null));

        /// <summary>
        /// Each handler skips events already marked handled and sets Handled only when it acts, so
        /// an Up press elsewhere in the list or a Down press with an empty list keeps the default
        /// behaviour.
        /// </summary>
        IEnumerable<IDisposable> RegisterKeyboardShortcuts()
        {
            // up from first item in list to focus search box
            yield return repositoryList.Events().PreviewKeyDown
                .Where(x => !x.Handled && x.Key == Key.Up)
                .Subscribe(key =>
                {
                    if (repositoryList.SelectedIndex == 0)
                    {
                        filterText.TryMoveFocus(FocusNavigationDirection.First).Subscribe();
                        // Marking the key handled stops the list from also processing the same Up
                        // press.
                        key.Handled = true;
                    }
                });

            // down from search box to focus into list
            yield return filterText.Events().PreviewKeyDown
                .Where(x => !x.Handled && x.Key == Key.Down)
                .Subscribe(key =>
                {
                    if (repositoryList.HasItems)
                    {
                        // select first item and set focus
                        repositoryList.SelectAndFocusItem(0);
                        key.Handled = true;
                    }
                });
        }

        /// <summary>
        /// The handler is stored in a local variable so that the same delegate instance can be
        /// detached when d disposes it.
        /// </summary>
        void WireUpContextMenu(Action<IDisposable> d)
        {
            ContextMenuEventHandler contextMenuHandler = (s, e) =>
            {
                // A selected item that is not a tile view model, or no selection at all, stores
                // null.
                ViewModel.ContextMenu.SelectedRepositoryViewModel = ((ListBox) s).SelectedItem as IBrowseRepositoriesRepositoryTileViewModel;
            };
            repositoryList.ContextMenuOpening += contextMenuHandler;
            d(Disposable.Create(() =>
            {
                repositoryList.ContextMenuOpening -= contextMenuHandler;
            }));
        }

        public BrowseRepositoriesAccountViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as BrowseRepositoriesAccountViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// The non-generic IViewFor accessor forwards to the typed property, so a value of any
        /// other type is stored as null.
        /// </summary>
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as BrowseRepositoriesAccountViewModel; }
        }
    }
}
