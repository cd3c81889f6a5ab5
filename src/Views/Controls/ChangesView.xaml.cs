/*
 * Connects a new-commit view model to a WPF view that lists changed files beside a commit form.
 * When the view is activated, it binds the context menus, file counts, loading and selection state
 * to named controls and passes the same view model to the embedded commit form. Each subscription
 * is handed to the activation disposer, so it ends when the view is deactivated. Keyboard handlers
 * move focus between the select-all checkbox, the file list and the commit summary box, and Space
 * toggles whether the selected file is part of the commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows;
using GitHub.Extensions;
using GitHub.UI;
using GitHub.ViewModels;
using ReactiveUI;
using GitHub.Extensions.Reactive;
using System.Windows.Input;
using System.Windows.Controls;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using GitHub.Models;

namespace GitHub.Views.Controls
{
    /// <summary>
    /// Interaction logic for ChangesView.xaml
    /// </summary>
    public partial class ChangesView : IViewFor<INewCommitViewModel>
    {
        /// <summary>
        /// Identifies the <see cref="ViewModel"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel),
            typeof(INewCommitViewModel),
            typeof(ChangesView),
            new PropertyMetadata(default(INewCommitViewModel)));

        /// <summary>
        /// Every binding is created inside WhenActivated, so none of them exists until the view is
        /// activated.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        public ChangesView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // Both menus come from the control's resources, and their ItemsSource is replaced
                // each time the view model supplies a new item list.
                var contextMenu = Resources["fileListContextMenu"] as ContextMenu;
                var headerContextMenu = Resources["headerContextMenu"] as ContextMenu;

                d(this.WhenAny(v => v.ViewModel.ContextMenu.Items, x => x.Value)
                    .Subscribe(items => contextMenu.ItemsSource = items));

                d(this.WhenAny(v => v.ViewModel.HeaderContextMenu.Items, x => x.Value)
                    .Subscribe(items => headerContextMenu.ItemsSource = items));

                // A count of 1 shows "1 change" and a count of 3 shows "3 changes". A count of 0
                // shows "0 changes" while the nothing-to-commit message below becomes visible.
                d(this.OneWayBind(ViewModel, vm => vm.ModifiedFilesCount, v => v.changedFileCount.Text,
                    count => string.Format(CultureInfo.InvariantCulture, "{0} {1}", count, count == 1 ? "change" : "changes")));

                d(this.OneWayBind(ViewModel, vm => vm.ModifiedFilesCount, v => v.nothingToCommitMessage.Visibility,
                    count => count == 0 ? Visibility.Visible : Visibility.Collapsed));

                d(this.OneWayBind(ViewModel, vm => vm.Files.Items, v => v.Files.ItemsSource));

                // The commit form gets whatever view model this view holds and follows each
                // replacement.
                d(this.WhenAny(x => x.ViewModel, x => x.Value)
                    .BindTo(this, v => v.commitForm.ViewModel));

                d(this.Bind(ViewModel, vm => vm.SelectAll, v => v.SelectAll.IsChecked));

                // The loading flag is delivered on the main-thread scheduler before it sets the
                // progress bar's Visibility.
                d(this.WhenAny(x => x.ViewModel.IsLoadingChanges, x => x.Value)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .BindTo(this, x => x.progressBar.Visibility));

                d(this.OneWayBind(ViewModel, vm => vm.Files.SelectedItem, v => v.uncommittedChange.Visibility,
                    x => x == null ? Visibility.Collapsed : Visibility.Visible));

                d(this.OneWayBind(ViewModel, vm => vm.NoChangesFound, v => v.noChangesPanel.Visibility));

                // Select-all is enabled only while the file list has at least one item.
                d(this.WhenAny(x => x.ViewModel.Files.Items.Count, x => x.Value)
                    .Select(x => x > 0)
                    .BindTo(this, v => v.SelectAll.IsEnabled));

                d(this.WhenAny(x => x.ViewModel.OpenInExplorer, x => x.Value)
                    .BindTo(this, v => v.openInExplorer.Command));

                // This is a two-way binding, so selecting a row with the mouse or keyboard also
                // updates the view model's selection.
                d(this.Bind(ViewModel, vm => vm.Files.SelectedItem, v => v.Files.SelectedItem));

                d(this.OneWayBind(ViewModel, vm => vm.SelectedFile, v => v.uncommittedChange.ViewModel));

                // Scan has no seed, so the first selection is passed through without a call. After
                // that, the previous item is the accumulator: changing from A to B calls
                // A.LostFocus(), and a null previous selection is skipped.
                d(this.WhenAny(x => x.ViewModel.Files.SelectedItem, x => x.Value)
                    .Scan((prev, next) => {
                        if (prev != null)
                        {
                            prev.LostFocus();
                        }
                        return next;
                    })
                    .Subscribe());

                foreach (var key in RegisterHistoryKeyboardShortcuts())
                {
                    d(key);
                }
            });
        }

        public INewCommitViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as INewCommitViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as INewCommitViewModel; }
        }

        /// <summary>
        /// This is an iterator, so each subscription is created only when the constructor's foreach
        /// reaches it.
        /// </summary>
        IEnumerable<IDisposable> RegisterHistoryKeyboardShortcuts()
        {
            // Up on the first row moves focus to the select-all checkbox. Switch drops an
            // unfinished focus attempt when a newer key press arrives.
            yield return Files.Events().PreviewKeyDown
                .Where(x => !x.Handled && x.Key == Key.Up)
                .Select(key =>
                {
                    if (Files.SelectedIndex == 0 && Files.Items.Count > 0)
                    {
                        key.Handled = true;
                        return SelectAll.TryFocus();
                    }
                    return Observable.Return(false);
                })
                .Switch()
                .Subscribe();

            // Down on the checkbox moves focus into the file list.
            yield return SelectAll.Events().PreviewKeyDown
                .Where(x => !x.Handled && x.Key == Key.Down)
                .Do(x => x.Handled = true)
                .Select(x => TryFocusFileList())
                .Switch()
                .Subscribe();

            // Up on the checkbox is marked handled and nothing else happens, so focus stays where
            // it is.
            yield return SelectAll.Events().PreviewKeyDown
                .Where(x => !x.Handled && x.Key == Key.Up)
                .Do(x => x.Handled = true)
                .Subscribe();

            // Down on the last row moves focus to the summary box. With an empty list,
            // SelectedIndex -1 equals Count - 1, which is also -1, so this branch is taken there
            // too.
            yield return Files.Events().PreviewKeyDown
                .Where(x => !x.Handled && x.Key == Key.Down)
                .Select(key =>
                {
                    if (Files.SelectedIndex == Files.Items.Count - 1)
                    {
                        key.Handled = true;
                        return commitForm.SummaryTextBox.TryMoveFocus(FocusNavigationDirection.First);
                    }
                    return Observable.Return(false);
                })
                .Switch()
                .Subscribe();

            // Space is handled on key up and flips IncludeInCommit for the selected file only when
            // it is an uncommitted-file view model.
            yield return Files.Events().PreviewKeyUp
                .Where(x => x.Key == Key.Space && !x.Handled)
                .Do(x =>
                {
                    if (Files.SelectedItem is IUncommittedFileViewModel vm)
                    {
                        x.Handled = true;
                        vm.IncludeInCommit = !vm.IncludeInCommit;
                    }
                })
                .Subscribe();

            // Up in the summary box returns focus to the file list, but not while the form's
            // drop-down is open.
            yield return commitForm.SummaryTextBox.Events().PreviewKeyDown
                .Where(x => x.Key == Key.Up && !x.Handled)
                .Where(a => !commitForm.IsDropDownOpen)
                .Do(x => x.Handled = true)
                .Select(x => TryFocusFileList())
                .Switch()
                .Subscribe();
            
        }

        /// <summary>
        /// With three items and no selection, the index is set to 0 and that row's ListBoxItem is
        /// focused. An empty list, or a row whose container has not been generated, yields false.
        /// </summary>
        IObservable<bool> TryFocusFileList()
        {
            if (Files.Items.Count > 0)
            {
                if (Files.SelectedIndex == -1)
                {
                    Files.SelectedIndex = 0;
                }
                if (Files.ItemContainerGenerator.ContainerFromIndex(Files.SelectedIndex) is ListBoxItem item)
                {
                    return item.TryFocus();
                }
            }
            return Observable.Return(false);
        }
    }
}
