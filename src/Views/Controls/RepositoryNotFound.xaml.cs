/*
 * Offers browse, clone-again and remove commands for a repository that can no longer be found
 * locally. While the control is activated, it binds those commands to buttons, shows or hides the
 * clone-again button from CanCloneAgain, and shows the repository's quoted name and its local
 * working directory. An options button and popup share the options menu view model's
 * IsPopupVisible state. The view model is never read from DataContext, so it must be assigned
 * through the ViewModel property or IViewFor.ViewModel.
 */
using System.Globalization;
using System.Windows;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.Views.Controls
{
    public partial class RepositoryNotFound : IViewFor<IRepositoryNotFoundViewModel>
    {
        public RepositoryNotFound()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.BindCommand(ViewModel, 
                    vm => vm.Browse, v => v.Locate));
                d(this.BindCommand(ViewModel, 
                    vm => vm.CloneAgain, v => v.CloneAgain));
                // The CloneAgain button takes its command and its visibility from two separate
                // view model members.
                d(this.OneWayBind(ViewModel, 
                    vm => vm.CanCloneAgain, v => v.CloneAgain.Visibility));
                d(this.BindCommand(ViewModel, 
                    vm => vm.Remove, v => v.Remove));

                // The invariant culture keeps the format stable; a name of octokit is shown as
                // "octokit", with the quotes.
                d(this.OneWayBind(ViewModel,
                    vm => vm.Repository.Name, v => v.repoName.Text, name => string.Format(CultureInfo.InvariantCulture, "\"{0}\"", name)));
                d(this.OneWayBind(ViewModel,
                    vm => vm.Repository.LocalWorkingDirectory, v => v.repoLocation.Text));

                // This binding is two-way, so the button's checked state and the popup's
                // visibility always match.
                d(this.Bind(ViewModel, vm => vm.OptionsMenuViewModel.IsPopupVisible,
                    v => v.optionsMenuButton.IsChecked));
                d(this.OneWayBind(ViewModel,
                    vm => vm.OptionsMenuViewModel.IsPopupVisible, v => v.optionsMenu.Visibility));
                d(this.OneWayBind(ViewModel,
                    vm => vm.OptionsMenuViewModel, v => v.optionsMenu.DataContext));
            });
        }

        public IRepositoryNotFoundViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as IRepositoryNotFoundViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A value of any other type sets ViewModel to null.
            set { ViewModel = value as IRepositoryNotFoundViewModel; }
        }

        /// <summary>
        /// With a null default, ViewModel stays null until something assigns it.
        /// </summary>
        public static readonly DependencyProperty
            ViewModelProperty = DependencyProperty.Register(
                "ViewModel", typeof(IRepositoryNotFoundViewModel), typeof(RepositoryNotFound), new PropertyMetadata(null));
    }
}
