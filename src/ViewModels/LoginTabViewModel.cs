/*
 * Serves as the base for the sign-in forms. Subclasses supply LogIn, the password-reset address
 * and CanLogin, and this class wires the fields, validators and commands around them. Login runs
 * LogInAndShowResult, which clears the failure flags, receives the subclass's result on the main
 * thread and sets the flag that matches the result. Clear empties the fields and flags and resets
 * both validators.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Models;
using GitHub.Validation;
using NLog;
using ReactiveUI;

namespace GitHub.ViewModels
{
    /// <summary>
    /// What the public-service and enterprise sign-in forms share: the user name and password with
    /// their validators, and the Login, Reset and ForgotPassword commands. A failed sign-in shows
    /// its reason; an error (no connection, ...) is raised as a LoginToGitHubUserError.
    /// </summary>
    public abstract class LoginTabViewModel : ReactiveObject
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly ObservableAsPropertyHelper<bool> isLoggingIn;
        string usernameOrEmail;
        string password;
        /// <summary>
        /// Changed only through the protected CanLogin setter. Login's can-execute follows it, so
        /// the command stays disabled until a subclass sets it to true.
        /// </summary>
        bool canLogin;
        bool showLogInFailedError;
        bool showTwoFactorAuthFailedError;

        protected LoginTabViewModel(IRepositoryHosts repositoryHosts, IBrowser browser)
        {
            Ensure.ArgumentNotNull(repositoryHosts, nameof(repositoryHosts));
            Ensure.ArgumentNotNull(browser, nameof(browser));

            RepositoryHosts = repositoryHosts;
            Browser = browser;

            UsernameOrEmailValidator = ReactivePropertyValidator.For(this, x => x.UsernameOrEmail)
                .IfNullOrEmpty("Please enter your username or email address");
            PasswordValidator = ReactivePropertyValidator.For(this, x => x.Password)
                .IfNullOrEmpty("Please enter your password");

            Login = ReactiveCommand.CreateAsyncObservable(this.WhenAny(x => x.CanLogin, x => x.Value), _ => LogInAndShowResult());
            // A returned result such as CredentialFailure is not an exception. Only errors thrown
            // while logging in reach this handler, where they are logged as warnings and raised to
            // the user.
            Login.ThrownExceptions.Subscribe(ex =>
            {
                log.Warn("Signing in failed.", ex);
                LoginToGitHubUserError.Throw(ex);
            });
            isLoggingIn = Login.IsExecuting.ToProperty(this, x => x.IsLoggingIn);

            // Clear is virtual, so a form can reset more of its own state; the observable it
            // returns is what the command executes.
            Reset = ReactiveCommand.CreateAsyncObservable(_ => Clear());

            // Nothing is opened while PasswordResetUrl is null, and the command still returns a
            // single Unit.
            ForgotPassword = ReactiveCommand.CreateAsyncObservable(_ =>
            {
                var url = PasswordResetUrl;
                if (url != null)
                    Browser.OpenUrl(url);
                return Observable.Return(Unit.Default);
            });
        }

        public string UsernameOrEmail
        {
            get { return usernameOrEmail; }
            set { this.RaiseAndSetIfChanged(ref usernameOrEmail, value); }
        }

        public ReactivePropertyValidator UsernameOrEmailValidator { get; private set; }

        public string Password
        {
            get { return password; }
            set { this.RaiseAndSetIfChanged(ref password, value); }
        }

        public ReactivePropertyValidator PasswordValidator { get; private set; }

        public IReactiveCommand<AuthenticationResult> Login { get; private set; }
        public IReactiveCommand<Unit> Reset { get; private set; }
        public IReactiveCommand<Unit> ForgotPassword { get; private set; }

        /// <summary>
        /// Set by each form from its validators.
        /// </summary>
        public bool CanLogin
        {
            get { return canLogin; }
            protected set { this.RaiseAndSetIfChanged(ref canLogin, value); }
        }

        public bool IsLoggingIn { get { return isLoggingIn.Value; } }

        public bool ShowLogInFailedError
        {
            get { return showLogInFailedError; }
            private set { this.RaiseAndSetIfChanged(ref showLogInFailedError, value); }
        }

        public bool ShowTwoFactorAuthFailedError
        {
            get { return showTwoFactorAuthFailedError; }
            private set { this.RaiseAndSetIfChanged(ref showTwoFactorAuthFailedError, value); }
        }

        protected IRepositoryHosts RepositoryHosts { get; private set; }
        protected IBrowser Browser { get; private set; }

        /// <summary>
        /// Null while the host is not known.
        /// </summary>
        protected abstract Uri PasswordResetUrl { get; }

        protected abstract IObservable<AuthenticationResult> LogIn();

        protected virtual IObservable<Unit> Clear()
        {
            UsernameOrEmail = null;
            Password = null;
            // The failure flags are cleared along with the fields, so a reset form shows no error
            // from before.
            ShowLogInFailedError = false;
            ShowTwoFactorAuthFailedError = false;
            return Observable.Merge(UsernameOrEmailValidator.ResetAsync(), PasswordValidator.ResetAsync())
                .AsCompletion();
        }

        IObservable<AuthenticationResult> LogInAndShowResult()
        {
            // Cleared before the new attempt, so an earlier failure is not shown while this
            // attempt runs.
            ShowLogInFailedError = false;
            ShowTwoFactorAuthFailedError = false;
            // The result is moved to the main thread before the flags are set, because setting
            // them raises property changes for bound views.
            return LogIn()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(result =>
                {
                    // Each result sets both flags: at most one becomes true, and success or any
                    // other result leaves both false.
                    ShowLogInFailedError = result == AuthenticationResult.CredentialFailure;
                    ShowTwoFactorAuthFailedError = result == AuthenticationResult.VerificationFailure;
                });
        }
    }
}
