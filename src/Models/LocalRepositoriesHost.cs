/*
 * Stands in as a host for the repositories on this computer so they fit the same host lists: it
 * reports itself signed in, its sign-in, sign-out and refresh calls succeed at once without doing
 * anything, and it has no address, API client or cache.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Api;
using GitHub.Helpers;
using Octokit;
using ReactiveUI;

namespace GitHub.Models
{
    /// <summary>
    /// The repositories on this computer that no host holds. It is always signed in, with one
    /// account of its own and no server behind it.
    /// </summary>
    public class LocalRepositoriesHost : ReactiveObject, IRepositoryHost
    {
        public LocalRepositoriesHost()
        {
            // Built with no avatar provider, so the account has no avatar; as this host's account
            // its IsLocal is true.
            User = new Account(this, new User { Login = "local", Name = "Local repositories" }, null);
            Organizations = new ReactiveList<IAccount>();
            // Accounts holds only the user, matching the empty organizations list.
            Accounts = new ReactiveList<IAccount>(new[] { User });
        }

        /// <summary>
        /// Callers get null for these, as there is no server behind this host.
        /// </summary>
        public HostAddress Address { get { return null; } }
        public IApiClient ApiClient { get { return null; } }
        public IHostCache Cache { get { return null; } }
        public bool IsGitHub { get { return false; } }
        public bool IsEnterprise { get { return false; } }
        public bool IsLocal { get { return true; } }
        public bool IsLoggedIn { get { return true; } }
        public bool IsLoggingIn { get { return false; } }
        public string Title { get { return "Local"; } }
        public IAccount User { get; private set; }
        public ReactiveList<IAccount> Organizations { get; private set; }
        public ReactiveList<IAccount> Accounts { get; private set; }

        public IObservable<AuthenticationResult> LogIn(string usernameOrEmail, string password)
        {
            return Observable.Return(AuthenticationResult.Success);
        }

        public IObservable<AuthenticationResult> LogInFromCache()
        {
            return Observable.Return(AuthenticationResult.Success);
        }

        public IObservable<Unit> LogOut()
        {
            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> Refresh()
        {
            return Observable.Return(Unit.Default);
        }

        /// <summary>
        /// The given refresh runs with this host as soon as Refresh is called, since the host has
        /// nothing of its own to reload.
        /// </summary>
        public IObservable<Unit> Refresh(Func<IRepositoryHost, IObservable<Unit>> refreshTrackedRepositoriesFunc)
        {
            return refreshTrackedRepositoriesFunc(this);
        }
    }
}
