/*
 * Shows a branch picker as a toggle button plus a popup, wired to a branch-selection view model
 * through ReactiveUI bindings made while the control is active. Both the button's checked state
 * and the popup's open state follow IsPopupVisible, and the button text shows the selected
 * branch's name.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using GitHub.ViewModels;
using GitHub.UI;
using System.Windows.Controls.Primitives;
using GitHub.Primitives;

namespace GitHub.Views.Controls
{
	/// <summary>
	/// Interaction logic for BranchDropDown.xaml
	/// </summary>
	public partial class BranchDropDown : UserControl, IViewFor<IBranchSelectionViewModel>
	{
		public static readonly DependencyProperty ViewModelProperty =
			DependencyProperty.Register(nameof(ViewModel), typeof(IBranchSelectionViewModel), typeof(BranchDropDown), new PropertyMetadata(null));

		public BranchDropDown()
		{
			InitializeComponent();

			this.WhenActivated(d =>
			{
				// Two-way, so clicking the button sets IsPopupVisible, which opens the popup
				// through the binding below.
				d(this.Bind(ViewModel, vm => vm.IsPopupVisible, v => v.branchSelectionButton.IsChecked));
				d(this.OneWayBind(ViewModel, vm => vm.SelectedBranchViewModel.DisplayName, v => v.baseBranchName.Text));
				d(this.OneWayBind(ViewModel, vm => vm.IsPopupVisible, v => v.branchPopup.IsOpen));
				// Hands each new ViewModel, null included, on to the inner branchSelection view.
				d(this.WhenAny(x => x.ViewModel, x => x.Value).BindTo(this, x => x.branchSelection.ViewModel));
			});
		}

		public IBranchSelectionViewModel ViewModel
		{
			get { return (IBranchSelectionViewModel)GetValue(ViewModelProperty); }
			set { SetValue(ViewModelProperty, value); }
		}

		object IViewFor.ViewModel
		{
			get { return ViewModel; }
			// A value of any other type becomes null instead of throwing.
			set { ViewModel = value as IBranchSelectionViewModel; }
		}
	}
}
