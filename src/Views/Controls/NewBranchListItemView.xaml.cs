/*
 * Shows one branch list entry for an IBranchViewModel. The view model is taken from the
 * DataContext whenever that changes. While the control is active, the branch name, activity time
 * and current-branch state are bound one way to named elements. IsCurrent drives two visibilities
 * in opposite directions, so the current branch shows the head indicator in place of the
 * last-updated text.
 */
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using GitHub.UI;
using GitHub.ViewModels;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using ReactiveUI.Xaml;

namespace GitHub.Views.Controls
{
    /// <summary>
    /// Interaction logic for NewBranchListItemView.xaml
    /// </summary>
    public partial class NewBranchListItemView : UserControl, IViewFor<IBranchViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(IBranchViewModel), typeof(NewBranchListItemView), new PropertyMetadata(null));

        public NewBranchListItemView()
        {
            InitializeComponent();

            // A DataContext that is not an IBranchViewModel sets ViewModel to null rather than
            // leaving the previous view model in place.
            this.DataContextChanged += (s, e) => ViewModel = e.NewValue as IBranchViewModel;

            // Each binding is handed to d, so all four are disposed when the control is
            // deactivated and rebuilt on the next activation.
            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.DisplayName, v => v.branchName.Text));
                d(this.OneWayBind(ViewModel, vm => vm.ActivityTime, v => v.lastUpdated.Text));
                d(this.OneWayBind(ViewModel, vm => vm.IsCurrent, v => v.headIndicator.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.IsCurrent, v => v.lastUpdated.Visibility,
                    null, BooleanToVisibilityHint.Inverse));
            });
        }

        public IBranchViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as IBranchViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as IBranchViewModel; }
        }
    }
}
