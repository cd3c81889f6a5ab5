/*
 * Shows a logged-in user's avatar, names, plan text, private repository usage, enterprise URL and
 * logout and manage buttons by binding them to an ILoggedInUserViewModel. The view model is kept
 * in a dependency property that follows DataContext changes. All bindings are created inside
 * WhenActivated, and each one is passed to d so that it is disposed when the control is
 * deactivated.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using GitHub.Models;
using GitHub.UI;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.Views.Controls
{
    /// <summary>
    /// A user control showing an avatar and menu for logged in users.
    /// </summary>
    public partial class Logout : IViewFor<ILoggedInUserViewModel>
    {
        /// <summary>
        /// Backing store for ViewModel, defaulting to null, so the bindings show nothing until
        /// DataContext or the IViewFor setter supplies a view model.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel",
                typeof (ILoggedInUserViewModel),
                typeof (Logout),
                new PropertyMetadata(null));

        /// <summary>
        /// Initializes a new instance of the Logout class.
        /// </summary>
        public Logout()
        {
            InitializeComponent();
            
            // Keep the ViewModel in step with the DataContext.
            this.DataContextChanged += (s, e) => ViewModel = e.NewValue as ILoggedInUserViewModel;

            this.WhenActivated(d =>
            {
                // WhenAny watches the whole ViewModel.Avatar path, so the image updates when the
                // view model is replaced as well as when Avatar changes.
                d(this.WhenAny(x => x.ViewModel.Avatar, (x => x.Value)).BindTo(this, x => x.avatarImage.Source));
                d(this.WhenAny(x => x.ViewModel.Username, (x => x.Value)).BindTo(this, x => x.usernameLabel.Text));
                d(this.WhenAny(x => x.ViewModel.FullName, (x => x.Value)).BindTo(this, x => x.fullNameLabel.Text));
                d(this.OneWayBind(ViewModel, vm => vm.PlanDescription, v => v.planDescriptionText.Text));
                d(this.OneWayBind(ViewModel, vm => vm.ShowPlanDescription, v => v.planDescriptionText.Visibility));
                // The bar's value is the owned count and its maximum is the plan limit, so for
                // example 3 owned of 5 allowed fills three fifths of the bar.
                d(this.OneWayBind(ViewModel, vm => vm.OwnedPrivateRepos, v => v.privateRepoProgress.Value));
                d(this.OneWayBind(ViewModel, vm => vm.PrivateReposInPlan, v => v.privateRepoProgress.Maximum));
                d(this.OneWayBind(ViewModel, vm => vm.ShowPrivateRepositoryUsage, v => v.privateRepoProgress.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.ShowUnlimitedPrivateRepositoryUsage, v => v.unlimitedPrivateRepoProgress.Visibility));
                d(this.OneWayBind(ViewModel, x => x.EnterpriseUrl, x => x.enterpriseUrlLabel.Text));
                d(this.OneWayBind(ViewModel, x => x.ShowEnterpriseUrl, x => x.enterpriseUrlLabel.Visibility));
                // BindCommand assigns LogoutCommand as the button's Command, so the button's
                // enabled state follows the command's CanExecute.
                d(this.BindCommand(ViewModel, x => x.LogoutCommand, x => x.logoutButton));
                d(this.BindCommand(ViewModel, x => x.ManageCommand, x => x.manageButton));
                d(this.OneWayBind(ViewModel, x => x.ShowManagePlan, x => x.manageButton.Visibility));
            });
        }

        /// <summary>
        /// Gets or sets the current view model
        /// </summary>
        public ILoggedInUserViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as ILoggedInUserViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Non-generic IViewFor member used by ReactiveUI, and the as-cast stores null for any
        /// value that is not an ILoggedInUserViewModel.
        /// </summary>
        object ReactiveUI.IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as ILoggedInUserViewModel; }
        }
    }
}
