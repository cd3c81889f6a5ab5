/*
 * The members a public-service sign-in form binds to: the two fields with their validators, a
 * Login command yielding an AuthenticationResult, progress and failure flags, and the Reset and
 * ForgotPassword commands.
 */
using System.Reactive;
using GitHub.Models;
using GitHub.Validation;
using ReactiveUI;

namespace GitHub.ViewModels
{
    /// <summary>
    /// Signing in to the public service.
    /// </summary>
    public interface ILoginToGitHubViewModel
    {
        string UsernameOrEmail { get; set; }
        ReactivePropertyValidator UsernameOrEmailValidator { get; }
        string Password { get; set; }
        ReactivePropertyValidator PasswordValidator { get; }
        IReactiveCommand<AuthenticationResult> Login { get; }
        bool IsLoggingIn { get; }
        bool ShowLogInFailedError { get; }
        bool ShowTwoFactorAuthFailedError { get; }
        IReactiveCommand<Unit> Reset { get; }
        IReactiveCommand<Unit> ForgotPassword { get; }
    }
}
