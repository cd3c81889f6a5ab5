/*
 * Sample login screen showing a login in progress in DotComOrEnterprise mode, with an
 * AppContextDesigner context, a fixed prefix and a fixed button text. The constructor gives the
 * bound buttons commands from ReactiveCommand.Create so they have something to attach to.
 * Activate, Cancel and Deactivate do nothing. LoginControlViewModel, the host, the credentials and
 * the failure fields stay at their defaults.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Security;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.Validation;
using Octokit;
using ReactiveUI;
using GitHub.Primitives;
using GitHub.ViewModels;

namespace GitHub.SampleData
{
    [ExcludeFromCodeCoverage]
    public class LoginViewModelDesigner : ReactiveScreen, ILoginViewModel
    {
        public LoginViewModelDesigner ()
        {
            IsLoginInProgress = true;
            // Chained assignment: Cancel, Signup and ForgotPassword all hold one command instance.
            // A subscriber to any of the three sees executions triggered through the other two,
            // while LoginCommand gets its own instance.
            CancelCommand = SignupCommand = ForgotPasswordCommand = ReactiveCommand.Create();
            LoginCommand = ReactiveCommand.Create();
            AppContext = new AppContextDesigner();
            LoginPrefix = "login";
            LoginButtonText = "LOG ON";
            LoginMode = LoginMode.DotComOrEnterprise;
            // The same sharing applies here: one command instance backs both login-mode switch
            // properties.
            ShowDotComLoginCommand = ShowEnterpriseLoginCommand = ReactiveCommand.Create();
        }

        public string EnterpriseUrl { get; set; }

        public string LoginPrefix { get; set; }

        public ReactiveCommand<object> LoginCommand { get; private set; }

        public ReactiveCommand<object> CancelCommand { get; private set; }

        public ReactiveCommand<object> SignupCommand { get; private set; }

        public ReactiveCommand<object> ForgotPasswordCommand { get; private set; }

        public IAppContext AppContext { get; private set; }

        public string GitHubHost { get; set; }

        public bool CanLogin { get; set; }

        public bool IsLoginInProgress { get; set; }

        public string LoginFailedTitleText { get; protected set; }

        public string LoginButtonText { get; protected set; }

        public bool LoginFailed { get; set; }

        public string LoginFailedReason { get; set; }

        public string Password { get; set; }

        public string PasswordNoOp { get; set; }

        public string UsernameOrEmail { get; set; }

        public string UsernameOrEmailPromptLabel { get; set; }

        public bool ShowBackButton { get; set; }

        public LoginMode LoginMode { get; set; }

        public ReactiveCommand<object> ShowDotComLoginCommand { get; private set; }

        public ReactiveCommand<object> ShowEnterpriseLoginCommand { get; private set; }

        public ILoginControlViewModel LoginControlViewModel { get; private set; }

        public void Activate()
        {
        }

        public void Cancel()
        {
        }

        public bool IsStaffModeEnabled { get; set; }

        public void Deactivate(bool close)
        {
        }
    }
}
