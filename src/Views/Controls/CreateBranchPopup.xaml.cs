/*
 * Hosts a popup for creating a branch and wires it to an ICreateBranchPopupViewModel through
 * ReactiveUI bindings that exist only while the control is activated. The name the user types
 * flows two-way into the view model. The view model supplies the popup's visibility, the branch
 * drop-down, validation, the busy spinner, and a sanitized name with a warning panel. When the
 * popup becomes visible, focus moves into it. Pressing Escape runs the view model's Cancel
 * command.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GitHub.Extensions;
using GitHub.UI;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Legacy;
using TextBox = System.Windows.Controls.TextBox;
using Unit = System.Reactive.Unit;
using UserControl = System.Windows.Controls.UserControl;

namespace GitHub.Views.Controls
{
    public partial class CreateBranchPopup : UserControl, IViewFor<ICreateBranchPopupViewModel>
    {
        public CreateBranchPopup()
        {
            InitializeComponent();

            // Each subscription handed to d is disposed when the control deactivates, so bindings
            // do not outlive the view.
            this.WhenActivated(d =>
            {
                // The text box edits the raw name; the sanitized form comes back separately
                // through NewBranchName below.
                d(this.Bind(ViewModel, vm => vm.NewBranchNameImmediate, v => v.newBranchName.Text));
                d(this.OneWayBind(ViewModel, vm => vm.IsPopupVisible, v => v.Visibility));
                d(this.BindCommand(ViewModel, vm => vm.Create, v => v.createButton));
                d(this.OneWayBind(ViewModel, vm => vm.IsCreatingBranch, v => v.createButton.ShowSpinner));
                d(this.OneWayBind(ViewModel, vm => vm.BranchSelection, v => v.branchDropDown.ViewModel));
                d(this.OneWayBind(ViewModel, vm => vm.NewBranchNameValidator, v => v.branchNameValidationMessage.ReactiveValidator));
                d(this.OneWayBind(ViewModel, vm => vm.NewBranchName, v => v.sanitizedBranchName.Text));
                d(this.OneWayBind(ViewModel, vm => vm.ShowBranchNameSanitizedWarning, v => v.sanitizePanel.Visibility));

                // Only a true value tries to focus the first focusable element; Switch drops an
                // unfinished focus attempt if visibility changes again.
                d(this.WhenAny(x => x.ViewModel.IsPopupVisible, x => x.Value)
                    .Select(x => x ? FocusHelper.TryMoveFocus(this, FocusNavigationDirection.First) : Observable.Return(false))
                    .Switch()
                    .Subscribe());

                // Marking the key handled keeps Escape from reaching parent elements; Switch drops
                // a pending cancel if Escape is pressed again.
                d(this.Events().KeyUp
                    .Where(e => e.Key == Key.Escape)
                    .Do(e => e.Handled = true)
                    .Select(e => ViewModel.Cancel.ExecuteAsync(null))
                    .Switch().Subscribe());
            });
        }

        /// <summary>
        /// Identifies the ViewModel dependency property
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(ICreateBranchPopupViewModel),
                typeof(CreateBranchPopup), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the ViewModel property.
        /// </summary>
        public ICreateBranchPopupViewModel ViewModel
        {
            get { return (ICreateBranchPopupViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A value of any other type sets the property to null rather than throwing.
            set { ViewModel = value as ICreateBranchPopupViewModel; }
        }
    }
}
