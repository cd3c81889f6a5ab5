using GitHub.Models;
using GitHub.Validation;
using ReactiveUI;

namespace GitHub.ViewModels
{
    /// <summary>
    /// The ViewModel that handles logging into a GitHub for Enterprise account.
    /// </summary>
    public interface ILoginToGitHubForEnterpriseViewModel
    {
        /// <summary>
        /// The GitHub for Enterprise username or private email.
        /// </summary>
        string UsernameOrEmail { get; set; }
        /// <summary>
        /// A non-generic ReactivePropertyValidator, like the two below and unlike the string-typed
        /// validator on IPublishToHostViewModel. It reports on the field just above it.
        /// </summary>
        ReactivePropertyValidator UsernameOrEmailValidator { get; }

        /// <summary>
        /// The GitHub for Enterprise password. In practice we never actually store the password, just
        /// the ApiToken.
        /// </summary>
        string Password { get; set; }
        /// <summary>
        /// Validates the password while it is held in memory. The doc above says only the ApiToken
        /// is stored, so do not persist this value.
        /// </summary>
        ReactivePropertyValidator PasswordValidator { get; }

        /// <summary>
        /// The GitHub for Enterprise or Enterprise URL (or whatever GitHub decides to call it).
        /// </summary>
        string EnterpriseUrl { get; set; }
        /// <summary>
        /// Validates the server address entered above. Its result, together with the other two
        /// validators, matters to whether a login can be attempted.
        /// </summary>
        ReactivePropertyValidator EnterpriseUrlValidator { get; }

        /// <summary>
        /// Produces an observable with the result of the login attempt.
        /// </summary>
        IReactiveCommand<AuthenticationResult> Login { get; }

        /// <summary>
        /// Command to display documentation explaining how to login to GitHub for Enterprise.
        /// </summary>
        IReactiveCommand<System.Reactive.Unit> LearnMore { get; }

        /// <summary>
        /// Returns true if the user has entered their credentials and can attempt to login.
        /// </summary>
        bool CanLogin { get; }

        /// <summary>
        /// Determines if we are currently logging in.
        /// </summary>
        bool IsLoggingIn { get; }

        /// <summary>
        /// Determines if we are displaying the login failed error.
        /// </summary>
        bool ShowLogInFailedError { get; }

        /// <summary>
        /// Determines if we are displaying the two factor auth failed error.
        /// </summary>
        bool ShowTwoFactorAuthFailedError { get; }

        /// <summary>
        /// Determines if we are displaying the connect to host failed error.
        /// </summary>
        bool ShowConnectingToHostFailed { get; }

        /// <summary>
        /// Resets the login dialog.
        /// </summary>
        IReactiveCommand<System.Reactive.Unit> Reset { get; }

        /// <summary>
        /// Command to open a browser to GitHub Enterprise to allow the
        /// user to enter their username or password if they have forgotten it.
        /// </summary>
        IReactiveCommand<System.Reactive.Unit> ForgotPassword { get; }
    }
}
