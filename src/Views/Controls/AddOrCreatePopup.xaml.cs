/*
 * Shows a popup with clone, create and add tabs, each tab's DataContext taken from a child view
 * model of the popup's view model. The view model arrives through DataContext changes. The
 * bindings live only while the view is activated and are disposed with it. Tab selection is kept
 * in sync in both directions, and focus moves into the create tab whenever the popup becomes
 * visible.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveUI;
using System.Reactive.Linq;
using GitHub.ViewModels;
using GitHub.Extensions;
using System.Reactive.Disposables;

namespace GitHub.Views.Controls
{
    public partial class AddOrCreatePopup : UserControl, IViewFor<IAddOrCreatePopupViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel",
            typeof(IAddOrCreatePopupViewModel),
            typeof(AddOrCreatePopup),
            new UIPropertyMetadata((_, __) => { }));

        public AddOrCreatePopup()
        {
            InitializeComponent();

            // Setting the DataContext is how the view model arrives; a value that does not
            // implement the interface sets ViewModel to null.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as IAddOrCreatePopupViewModel;

            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.BrowseRepositoriesViewModel, v => v.cloneTab.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.CreateRepositoryViewModel, v => v.createTab.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.AddRepositoryViewModel, v => v.addTab.DataContext));
                // Two-way, so clicking a tab updates the view model and setting the flag selects
                // the tab; the add tab has no selection flag bound.
                d(this.Bind(ViewModel, vm => vm.IsCloneTabSelected, v => v.cloneTabItem.IsSelected));
                d(this.Bind(ViewModel, vm => vm.IsCreateTabSelected, v => v.createTabItem.IsSelected));

                // Fires on each change of IsVisible to true and asks the create tab to move focus
                // to its next element; Subscribe is what makes the chain run at all.
                d(this.WhenAny(x => x.IsVisible, x => x.Value)
                    .Where(x => x)
                    .SelectMany(x => createTab.TryMoveFocus(FocusNavigationDirection.Next))
                    .Subscribe());
            });
        }

        public GitHub.ViewModels.IAddOrCreatePopupViewModel ViewModel
        {
            get { return this.GetValue(ViewModelProperty) as IAddOrCreatePopupViewModel; }
            set { this.SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A value of any other type becomes null rather than throwing.
            set { ViewModel = value as IAddOrCreatePopupViewModel; }
        }
    }
}
