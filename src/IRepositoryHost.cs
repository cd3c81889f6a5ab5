using System;
using System.Reactive;
using GitHub.Api;
using GitHub.Helpers;
using GitHub.Models;
using ReactiveUI;

namespace GitHub
{
    /// <summary>
    /// A server the user can sign in to (the public service or an enterprise server), or the local
    /// repositories. Signed in, User is the user's account and Organizations those of its
    /// organizations; Accounts holds both, the user first.
    /// </summary>
    public interface IRepositoryHost : IReactiveObject
    {
        HostAddress Address { get; }
        IApiClient ApiClient { get; }
        IHostCache Cache { get; }
        bool IsGitHub { get; }
        bool IsEnterprise { get; }
        bool IsLocal { get; }
        bool IsLoggedIn { get; }
        bool IsLoggingIn { get; }
        string Title { get; }
        IAccount User { get; }
        ReactiveList<IAccount> Organizations { get; }
        ReactiveList<IAccount> Accounts { get; }

        /// <summary>
        /// Signs in and stores the login for the host; a two-factor challenge is put to the user
        /// as a TwoFactorRequiredUserError.
        /// </summary>
        IObservable<AuthenticationResult> LogIn(string usernameOrEmail, string password);

        /// <summary>
        /// Signs in with the login stored for the host, without asking the user anything.
        /// </summary>
        IObservable<AuthenticationResult> LogInFromCache();

        IObservable<Unit> LogOut();

        /// <summary>
        /// Reloads the user and organizations. It starts at once, subscribed to or not.
        /// </summary>
        IObservable<Unit> Refresh();

        /// <summary>
        /// Refresh, then the given refresh of whatever hangs off the host.
        /// </summary>
        IObservable<Unit> Refresh(Func<IRepositoryHost, IObservable<Unit>> refreshTrackedRepositoriesFunc);
    }
}
