/*
 * Binds the enterprise sign-in form to its view model each time the control is activated. The
 * address, user name and password flow both ways together with their validators. IsLoggingIn
 * disables the inputs and spins the button, the commands go to the button and the links, and three
 * failure flags toggle their messages.
 */
using System.Windows;
using System.Windows.Controls;
using GitHub.Extensions;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.Views.Controls
{
    /// <summary>
    /// The sign-in form of an enterprise server: its address, the user name or e-mail and the password.
    /// </summary>
    public partial class GitHubEnterpriseLogin : UserControl, IViewFor<ILoginToGitHubForEnterpriseViewModel>
    {
        /// <summary>
        /// The view model is stored as a dependency property so it can be set from XAML or data
        /// binding, and both the typed and the untyped ViewModel properties read it.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(ILoginToGitHubForEnterpriseViewModel), typeof(GitHubEnterpriseLogin), new PropertyMetadata(null));

        public GitHubEnterpriseLogin()
        {
            InitializeComponent();

            // Each binding is passed to d, so it is disposed when the control is deactivated and
            // made again on the next activation.
            this.WhenActivated(d =>
            {
                d(this.Bind(ViewModel, vm => vm.EnterpriseUrl, v => v.enterpriseUrl.Text));
                d(this.Bind(ViewModel, vm => vm.EnterpriseUrlValidator, v => v.enterpriseUrlValidationMessage.ReactiveValidator));
                d(this.Bind(ViewModel, vm => vm.UsernameOrEmail, v => v.userNameOrEmail.Text));
                d(this.Bind(ViewModel, vm => vm.UsernameOrEmailValidator, v => v.userNameOrEmailValidationMessage.ReactiveValidator));
                // The password goes through a separate helper that is also given the password
                // control itself.
                d(this.BindPasswordSkipInitialNull(ViewModel, vm => vm.Password, v => v.password.Text, password));
                d(this.Bind(ViewModel, vm => vm.PasswordValidator, v => v.passwordValidationMessage.ReactiveValidator));
                // Inverted so the fields lock while a sign-in is in progress and unlock when it
                // ends.
                d(this.OneWayBind(ViewModel, vm => vm.IsLoggingIn, v => v.enterpriseUrl.IsEnabled, x => !x));
                d(this.OneWayBind(ViewModel, vm => vm.IsLoggingIn, v => v.userNameOrEmail.IsEnabled, x => !x));
                d(this.OneWayBind(ViewModel, vm => vm.IsLoggingIn, v => v.password.IsEnabled, x => !x));
                d(this.BindCommand(ViewModel, vm => vm.Login, v => v.logInButton));
                d(this.OneWayBind(ViewModel, vm => vm.IsLoggingIn, v => v.logInButton.ShowSpinner));
                d(this.BindCommand(ViewModel, vm => vm.ForgotPassword, v => v.forgotPasswordLink));
                d(this.BindCommand(ViewModel, vm => vm.LearnMore, v => v.learnMoreLink));
                d(this.OneWayBind(ViewModel, vm => vm.ShowConnectingToHostFailed, v => v.connectingToHostFailedMessage.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.ShowLogInFailedError, v => v.loginFailedMessage.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.ShowTwoFactorAuthFailedError, v => v.twoFactorAuthFailedMessage.Visibility));
            });
        }

        public ILoginToGitHubForEnterpriseViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as ILoginToGitHubForEnterpriseViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A view model of any other type is stored as null rather than throwing.
            set { ViewModel = value as ILoginToGitHubForEnterpriseViewModel; }
        }
    }
}
