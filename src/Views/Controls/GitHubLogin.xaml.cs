/*
 * A WPF user control that shows a GitHub login form and two-way binds its username, password and
 * validators to an ILoginToGitHubViewModel. It also wires the view model's Login and
 * ForgotPassword commands to the button and link. All bindings are created inside WhenActivated
 * and handed to d, so they are disposed when the view deactivates. While IsLoggingIn is true, both
 * inputs are disabled and the login button shows a spinner.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GitHub.Extensions;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.Views.Controls
{
    public partial class GitHubLogin : UserControl, IViewFor<ILoginToGitHubViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(ILoginToGitHubViewModel), typeof(GitHubLogin), new PropertyMetadata(null));

        public GitHubLogin()
        {
            InitializeComponent();

            // Runs on every visibility change, so focus is requested on the username box each time
            // the control is shown, not just the first time.
            IsVisibleChanged += (s, e) =>
            {
                if (IsVisible)
                    userNameOrEmail.TryMoveFocus(FocusNavigationDirection.First)
                        .Subscribe();
            };

            this.WhenActivated(d =>
            {
                d(this.Bind(ViewModel, vm => vm.UsernameOrEmail, v => v.userNameOrEmail.Text));
                d(this.OneWayBind(ViewModel, vm => vm.IsLoggingIn, v => v.userNameOrEmail.IsEnabled, x => !x));
                d(this.Bind(ViewModel, vm => vm.UsernameOrEmailValidator, v => v.userNameOrEmailValidationMessage.ReactiveValidator));
                d(this.BindPasswordSkipInitialNull(ViewModel, vm => vm.Password, v => v.password.Text, password));
                d(this.OneWayBind(ViewModel, vm => vm.IsLoggingIn, v => v.password.IsEnabled, x => !x));
                d(this.Bind(ViewModel, vm => vm.PasswordValidator, v => v.passwordValidationMessage.ReactiveValidator));
                d(this.BindCommand(ViewModel, vm => vm.Login, v => v.logInButton));
                d(this.OneWayBind(ViewModel, vm => vm.IsLoggingIn, v => v.logInButton.ShowSpinner));
                d(this.BindCommand(ViewModel, vm => vm.ForgotPassword, v => v.forgotPasswordLink));

                // Either failure flag being true hides the general login text through the Inverse
                // hint, while the matching failure message below becomes visible.
                var logInFailed = this.WhenAny(x => x.ViewModel.ShowLogInFailedError, x => x.ViewModel.ShowTwoFactorAuthFailedError,
                    (x, y) => x.Value || y.Value);
                d(logInFailed.BindTo(this, v => v.loginText.Visibility, (object)BooleanToVisibilityHint.Inverse));

                d(this.OneWayBind(ViewModel, vm => vm.ShowLogInFailedError, v => v.loginFailedMessage.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.ShowTwoFactorAuthFailedError, v => v.twoFactorAuthFailedMessage.Visibility));
            });
        }

        public ILoginToGitHubViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as ILoginToGitHubViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // Assigning an object that is not an ILoginToGitHubViewModel stores null instead of
            // throwing, because of the as cast.
            set { ViewModel = value as ILoginToGitHubViewModel; }
        }
    }
}
