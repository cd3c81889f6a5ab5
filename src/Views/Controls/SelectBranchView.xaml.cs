/*
 * Drives a popup for picking a branch: once activated, it binds the view model's visibility,
 * filter text, branch list and selected branch to the controls, and shows the branches through a
 * sorted, grouped ListCollectionView. Each change to the branch list refreshes that view on the
 * main thread so sorting and grouping are recomputed. Keyboard handlers move focus between the
 * filter box and the list and run the view model's Accept or Cancel commands, while mouse movement
 * selects the item under the pointer and a mouse-up accepts it. Every subscription is passed to
 * the activation callback so it is disposed when the view deactivates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using GitHub.Helpers;
using GitHub.ViewModels;
using ReactiveUI;
using GitHub.UI;
using GitHub.Extensions;

namespace GitHub.Views.Controls
{
    public partial class SelectBranchView : IViewFor<IBranchSelectionViewModel>
    {
        /// <summary>
        /// Left offset of the popup's arrow, 270 by default; a value of 270 becomes the Arrow
        /// margin Thickness(270, 0, 0, -7).
        /// </summary>
        public static readonly DependencyProperty ArrowOffsetProperty = DependencyProperty.Register("ArrowOffset", typeof(double), typeof(SelectBranchView), new PropertyMetadata(270.0));
        public double ArrowOffset
        {
            get { return (double)GetValue(ArrowOffsetProperty); }
            set { SetValue(ArrowOffsetProperty, value); }
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(IBranchSelectionViewModel), typeof(SelectBranchView),
                new PropertyMetadata(null));

        /// <summary>
        /// Sorts by group enum order first, then recent branches newest first by timestamp; every
        /// non-recent branch maps to MinValue, so that key ties and they fall through to a
        /// case-insensitive name sort.
        /// </summary>
        static readonly IComparer<IBranchViewModel> groupComparer = OrderedComparer<IBranchViewModel>
            .OrderBy(x => x.Group)
            .ThenByDescending(x => (x.Group == BranchGroup.Recent) ? x.Timestamp : DateTimeOffset.MinValue)
            .ThenBy(x => x.DisplayName, StringComparer.OrdinalIgnoreCase);

        public SelectBranchView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.IsPopupVisible, v => v.Visibility));

                // Each time the popup becomes visible, the filter box takes focus so typing
                // filters at once.
                d(this.WhenAny(x => x.ViewModel.IsPopupVisible, x => x.Value)
                    .Where(visible => visible)
                    .Subscribe(x =>
                    {
                        filterTextBox.Focus();
                    }));
                d(this.Bind(ViewModel, vm => vm.FilterText, v => v.filterTextBox.Text));
                // CreateBranchesView wraps the list in a sorted, grouped view, so ItemsSource is a
                // ListCollectionView, which the refresh handler below casts to.
                d(this.OneWayBind(ViewModel, vm => vm.Branches, v => v.branchesList.ItemsSource, CreateBranchesView));

                // Each Changed notification calls Refresh so sorting and grouping are rebuilt;
                // ObserveOn keeps that on the UI thread.
                d(this.WhenAnyObservable(x => x.ViewModel.Branches.Changed)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ =>
                    {
                        ((ListCollectionView)branchesList.ItemsSource).Refresh();
                    }));

                d(this.Bind(ViewModel, vm => vm.SelectedBranchViewModelImmediate, v => v.branchesList.SelectedItem));

                // Switch unsubscribes from a pending TryFocus when visibility changes again, so an
                // attempt from an earlier showing is dropped.
                d(this.WhenAny(x => x.ViewModel.IsPopupVisible, x => x.Value)
                    .Select(x => x ? filterTextBox.TryFocus() : Observable.Return(false))
                    .Switch()
                    .Subscribe());
                d(this.WhenAny(x => x.ArrowOffset, x => x.Value)
                    .Select(x => new Thickness(x, 0, 0, -7))
                    .BindTo(this, x => x.Arrow.Margin));

                WireUpKeyboardNavigation(d);
                WireUpMouseEvents(d);
            });
        }

        void WireUpKeyboardNavigation(Action<IDisposable> d)
        {
            // Escape anywhere in the view is marked handled and runs Cancel.
            d(this.Events().KeyDown
                .Where(x => x.Key == Key.Escape)
                .Do(x => x.Handled = true)
                .InvokeCommand(this, x => x.ViewModel.Cancel));

            // Down or Page Down in the filter box moves focus into the list; with nothing selected
            // the current item is first moved to the first entry. If no container exists for that
            // item, nothing gets focus but the key is still handled.
            d(filterTextBox.Events().PreviewKeyDown
                .Where(x => x.Key == Key.Down || x.Key == Key.Next)
                .Subscribe(x =>
                {
                    if (branchesList.SelectedItem == null)
                    {
                        branchesList.Items.MoveCurrentToFirst();
                    }

                    var container = (ListBoxItem)branchesList.ItemContainerGenerator.ContainerFromItem(branchesList.Items.CurrentItem);
                    container?.Focus();
                    x.Handled = true;
                }));

            d(branchesList.Events().PreviewKeyDown
                .Where(e => e.Key == Key.Up || e.Key == Key.Prior)
                .Subscribe(x =>
                {
                    // Only on the first row does Up or Page Up return focus to the filter box;
                    // elsewhere the key is left for the list's own navigation.
                    if (branchesList.SelectedIndex == 0)
                    {
                        filterTextBox.Focus();
                        x.Handled = true;
                    }
                }));

            // Enter inside the list accepts the current selection.
            d(this.branchesList.Events().PreviewKeyDown
                .Where(e => e.Key == Key.Return || e.Key == Key.Return)
                .Do(x => x.Handled = true)
                .InvokeCommand(this, x => x.ViewModel.Accept));

            d(filterTextBox.Events().PreviewKeyDown
                .Where(x => x.Key == Key.Return || x.Key == Key.Return)
                .Where(_ => !string.IsNullOrEmpty(filterTextBox.Text))
                .Do(x =>
                {
                    // Enter in a non-empty filter box selects the first branch in the view's
                    // sorted order, e.g. when the filter leaves one branch, that branch is picked.
                    // Accept is invoked for any non-empty text, whether or not the list has items.
                    if (branchesList.Items.Count > 0)
                    {
                        var branch = branchesList.Items.OfType<IBranchViewModel>().FirstOrDefault();
                        if (branch != null)
                            ViewModel.SelectedBranchViewModelImmediate = branch;
                        x.Handled = true;
                    }
                })
                .InvokeCommand(this, x => x.ViewModel.Accept));
        }

        void WireUpMouseEvents(Action<IDisposable> d)
        {
            // A mouse-up accepts the item that the MouseMove handler last selected.
            d(this.branchesList.Events().MouseUp
                .Do(x => x.Handled = true)
                .InvokeCommand(this, x => x.ViewModel.Accept));

            d(this.branchesList.Events().MouseMove
                .Do(e =>
                {
                    // Select the item under the mouse
                    var clicked = (DependencyObject)e.OriginalSource;
                    // Text under the pointer can be a Run, which is not a visual; its Parent is
                    // used so the visual-tree walk starts from an element.
                    if (e.OriginalSource.GetType().IsAssignableFrom(typeof(Run)))
                    {
                        var run = (Run)e.OriginalSource;
                        clicked = run.Parent;
                    }

                    var element = clicked.FindVisualParent<ListBoxItem>();
                    // With the pointer over no item, such as a group header, the selection stays
                    // as it was.
                    if (element == null) return;

                    branchesList.SelectedIndex = branchesList.ItemContainerGenerator.IndexFromContainer(element);
                })
                .Subscribe());
        }

        static ListCollectionView CreateBranchesView(IReactiveDerivedList<IBranchViewModel> branches)
        {
            var view = new ListCollectionView(branches)
            {
                CustomSort = FakeNonGenericComparer.From(groupComparer)
            };

            // Items are grouped under the header text that BranchGroupDescription returns.
            view.GroupDescriptions.Add(new BranchGroupDescription());

            return view;
        }

        class BranchGroupDescription : GroupDescription
        {
            /// <summary>
            /// Maps each branch group to its header label; any other enum value throws.
            /// </summary>
            public override object GroupNameFromItem(object item, int level, CultureInfo culture)
            {
                var branch = (IBranchViewModel)item;
                switch (branch.Group)
                {
                    case BranchGroup.DefaultBranch:
                        return "Default branch";
                    case BranchGroup.Recent:
                        return "Recent branches";
                    case BranchGroup.Normal:
                        return "Other branches";
                    default:
                        throw new ArgumentOutOfRangeException("Unsupported branch group: " + branch.Group);
                }
            }

            /// <summary>
            /// Group names are matched by ordinal string equality.
            /// </summary>
            public override bool NamesMatch(object groupName, object itemName)
            {
                return string.Equals((string)groupName, (string)itemName);
            }
        }

        public IBranchSelectionViewModel ViewModel
        {
            get { return (IBranchSelectionViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // Assigning any object that is not an IBranchSelectionViewModel sets the view model to
            // null through the as cast.
            set { ViewModel = value as IBranchSelectionViewModel; }
        }
    }
}
