/*
 * Binds a commit entry form to its new-commit view model while the control is active. Summary and
 * description text bind both ways. The shared auto-complete advisor and the current branch name
 * flow one way into the view, and the button runs the model's CreateCommit command. IsCommitting
 * disables both input boxes and shows the button's spinner. Each binding goes to the activation
 * callback, so it is disposed on deactivation.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using GitHub.ViewModels;
using GitHub.UI;
using ReactiveUI;
using ReactiveUI.Xaml;
using System.Diagnostics.CodeAnalysis;

namespace GitHub.Views.Controls
{
    /// <summary>
    /// Interaction logic for CommitForm.xaml
    /// </summary>
    public partial class CommitForm : UserControl, IViewFor<INewCommitViewModel>
    {
        /// <summary>
        /// Exposes the inner auto-complete boxes so callers outside the control can query or drive
        /// them.
        /// </summary>
        public AutoCompleteBox SummaryTextBox { get{ return commitMessageTextBox; } }
        public AutoCompleteBox DescriptionTextBox { get { return commitDescriptionTextBox; } }

        public CommitForm()
        {
            InitializeComponent();
            this.WhenActivated(d => {
                d(this.OneWayBind(ViewModel, vm => vm.AutoCompleteAdvisor, v => v.commitMessageTextBox.Advisor));
                d(this.OneWayBind(ViewModel, vm => vm.AutoCompleteAdvisor, v => v.commitDescriptionTextBox.Advisor));

                d(this.Bind(ViewModel, vm => vm.MessageTitle, v => v.commitSummary.Text));
                d(this.Bind(ViewModel, vm => vm.MessageDescription, v => v.commitDescription.Text));
                // The selector inverts IsCommitting, so the boxes are enabled only while no commit
                // is running.
                d(this.OneWayBind(ViewModel, vm => vm.IsCommitting, v => v.commitMessageTextBox.IsEnabled, enabled => !enabled));
                d(this.OneWayBind(ViewModel, vm => vm.IsCommitting, v => v.commitDescriptionTextBox.IsEnabled, enabled => !enabled));
                d(this.BindCommand(ViewModel, vm => vm.CreateCommit, v => v.createCommitButton));
                d(this.OneWayBind(ViewModel, vm => vm.IsCommitting, v => v.createCommitButton.ShowSpinner));
                d(this.OneWayBind(ViewModel, vm => vm.CurrentBranchName, v => v.currentBranchName.Text));
            });
        }

        public static readonly DependencyProperty ViewModelProperty =
           DependencyProperty.Register("ViewModel", typeof(INewCommitViewModel), typeof(CommitForm), new PropertyMetadata(null));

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
        /// True when either auto-complete box has its suggestion list open, and false only when
        /// both are closed.
        /// </summary>
        public bool IsDropDownOpen
        {
            get
            {
                return SummaryTextBox.IsDropDownOpen || DescriptionTextBox.IsDropDownOpen;
            }
        }

        /// <summary>
        /// Returns keyboard focus to the summary box.
        /// </summary>
        private void OnCommit(object sender, RoutedEventArgs e)
        {
            commitMessageTextBox.Focus();
        }
    }
}
