/*
 * Shows the progress of cloning one repository inside a WPF control, driven by an
 * ICloneProgressViewModel taken from the control's DataContext. While the control is activated,
 * the view model's progress value, text and text-visibility flag feed a child info element, and
 * its repository name becomes that element's title. An options button and popup share the options
 * menu view model's IsPopupVisible state. The view model is stored in a dependency property and
 * exposed through both the typed and the untyped IViewFor members.
 */
using System.Windows;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.Views.Controls
{
    public partial class RepositoryCloneProgress : IViewFor<ICloneProgressViewModel>
    {
        public RepositoryCloneProgress()
        {
            InitializeComponent();

            // A DataContext of any other type leaves ViewModel null because of the `as` cast.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as ICloneProgressViewModel;

            // Every binding passed to d is disposed when the control deactivates.
            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel,
                    vm => vm.CloneProgressValue, v => v.cloneInfo.ProgressValue));

                // A repository named "octokit" gives the title "Cloning octokit".
                d(this.OneWayBind(ViewModel,
                    vm => vm.RepositoryName, v => v.cloneInfo.Title, repoName => "Cloning " + repoName));

                d(this.OneWayBind(ViewModel,
                    vm => vm.CloneProgressText, v => v.cloneInfo.ProgressText));
                d(this.OneWayBind(ViewModel,
                    vm => vm.ShowProgressText, v => v.cloneInfo.ShowProgressText));

                // This binding is two-way, so clicking the button opens or closes the popup, and
                // the view model closing the popup unchecks the button.
                d(this.Bind(ViewModel, vm => vm.OptionsMenuViewModel.IsPopupVisible,
                    v => v.optionsMenuButton.IsChecked));

                d(this.OneWayBind(ViewModel,
                    vm => vm.OptionsMenuViewModel.IsPopupVisible, v => v.optionsMenu.Visibility));
                d(this.OneWayBind(ViewModel,
                    vm => vm.OptionsMenuViewModel, v => v.optionsMenu.DataContext));
            });
        }

        public ICloneProgressViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as ICloneProgressViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A value of any other type sets ViewModel to null.
            set { ViewModel = value as ICloneProgressViewModel; }
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(ICloneProgressViewModel), typeof(RepositoryCloneProgress), new PropertyMetadata(null));
    }
}
