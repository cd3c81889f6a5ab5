/*
 * Tracks sign-in state for one server through an API client: LogIn authenticates, builds the user
 * account and loads organizations, then stores the login; LogInFromCache replays a stored login
 * with no prompts; Refresh reloads the same data while signed in. The user, organization and
 * account lists are changed on the main thread, so bindings see them there, and organization
 * accounts are reused by Id across reloads. LogOut resets the host only after the stored login and
 * caches are cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Api;
using GitHub.Cache;
using GitHub.Extensions;
using GitHub.Helpers;
using NLog;
using Octokit;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.Models
{
    /// <summary>
    /// The public service or an enterprise server. Signing in stores the login (LoginCache) so the
    /// next start and git's credential helper find it; signing out erases it, empties the host's
    /// caches and drops the credentials from the API client.
    /// </summary>
    public class RepositoryHost : ReactiveObject, IRepositoryHost
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly IApiClientFactory apiClientFactory;
        readonly ILoginCache loginCache;
        readonly IAvatarProvider avatarProvider;
        IApiClient apiClient;
        bool isLoggedIn;
        bool isLoggingIn;
        IAccount user;

        public RepositoryHost(
            HostAddress hostAddress,
            IApiClientFactory apiClientFactory,
            IHostCache hostCache,
            ILoginCache loginCache,
            IAvatarProvider avatarProvider)
        {
            Ensure.ArgumentNotNull(hostAddress, nameof(hostAddress));
            Ensure.ArgumentNotNull(apiClientFactory, nameof(apiClientFactory));
            Ensure.ArgumentNotNull(hostCache, nameof(hostCache));
            Ensure.ArgumentNotNull(loginCache, nameof(loginCache));

            Address = hostAddress;
            this.apiClientFactory = apiClientFactory;
            Cache = hostCache;
            this.loginCache = loginCache;
            this.avatarProvider = avatarProvider;
            // A client exists from the start; LogOut replaces it with a fresh one for the same
            // address.
            ApiClient = apiClientFactory.Create(hostAddress);
            Organizations = new ReactiveList<IAccount>();
            Accounts = new ReactiveList<IAccount>();
        }

        public HostAddress Address { get; private set; }

        public IApiClient ApiClient
        {
            get { return apiClient; }
            private set { this.RaiseAndSetIfChanged(ref apiClient, value); }
        }

        public IHostCache Cache { get; private set; }
        /// <summary>
        /// Only the public service's address counts as GitHub; every other address is an enterprise
        /// server, which is titled by its host name.
        /// </summary>
        public bool IsGitHub { get { return Address == HostAddress.GitHubDotComHostAddress; } }
        public bool IsEnterprise { get { return !IsGitHub; } }
        public bool IsLocal { get { return false; } }

        public bool IsLoggedIn
        {
            get { return isLoggedIn; }
            private set { this.RaiseAndSetIfChanged(ref isLoggedIn, value); }
        }

        public bool IsLoggingIn
        {
            get { return isLoggingIn; }
            private set { this.RaiseAndSetIfChanged(ref isLoggingIn, value); }
        }

        public string Title { get { return IsGitHub ? "GitHub" : Address.WebUri.Host; } }

        public IAccount User
        {
            get { return user; }
            private set { this.RaiseAndSetIfChanged(ref user, value); }
        }

        public ReactiveList<IAccount> Organizations { get; private set; }
        public ReactiveList<IAccount> Accounts { get; private set; }

        public IObservable<AuthenticationResult> LogIn(string usernameOrEmail, string password)
        {
            // The login is stored only after a successful sign-in, and the result waits for the
            // save and flush; a failed save surfaces as an error instead of Success.
            return LogIn(usernameOrEmail, password, AskForTwoFactorCode)
                .SelectMany(result => result.IsSuccess()
                    ? loginCache.SaveLogin(usernameOrEmail, password, Address)
                        .SelectMany(_ => loginCache.Flush())
                        .Select(_ => result)
                    : Observable.Return(result));
        }

        public IObservable<AuthenticationResult> LogInFromCache()
        {
            // An account that asks for a second factor can't be signed in without the user; that
            // counts as a failed verification here.
            return loginCache.GetLoginAsync(Address)
                .SelectMany(login => login == null
                    ? Observable.Return(AuthenticationResult.CredentialFailure)
                    : LogIn(login.UserName, login.Password, _ => Observable.Empty<TwoFactorChallengeResult>()));
        }

        public IObservable<Unit> LogOut()
        {
            return Observable.Defer(() =>
            {
                // Defer holds this logging and the cache calls back until subscription.
                log.Info("Logging out of {0}", Address.WebUri);
                return loginCache.EraseLogin(Address)
                    .SelectMany(_ => loginCache.Flush())
                    .SelectMany(_ => Cache.InvalidateAll())
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(_ =>
                    {
                        // This reset waits for the erase, flush and cache invalidation; if any of
                        // them fails, the host stays signed in.
                        ApiClient = apiClientFactory.Create(Address);
                        IsLoggedIn = false;
                        User = null;
                        Organizations.Clear();
                        Accounts.Clear();
                    });
            });
        }

        public IObservable<Unit> Refresh()
        {
            // Equal to the overload below with a refresh that does nothing.
            return Refresh(host => Observable.Return(Unit.Default));
        }

        /// <summary>
        /// IsLoggedIn is read when the deferred work runs; signed in, the user is updated on the
        /// main thread, then organizations are reloaded, and only then does the given refresh run.
        /// </summary>
        public IObservable<Unit> Refresh(Func<IRepositoryHost, IObservable<Unit>> refreshTrackedRepositoriesFunc)
        {
            // Signed out, there is nothing of the host's to reload.
            return Observable.Defer(() => !IsLoggedIn
                    ? Observable.Return(Unit.Default)
                    : ApiClient.GetUser()
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Do(ghUser => User.Update(ghUser))
                        .SelectMany(_ => LoadOrganizations())
                        .SelectMany(_ => refreshTrackedRepositoriesFunc(this)))
                .PublishAsync();
        }

        IObservable<AuthenticationResult> LogIn(
            string usernameOrEmail,
            string password,
            Func<TwoFactorRequiredException, IObservable<TwoFactorChallengeResult>> twoFactorChallengeHandler)
        {
            return Observable.Defer(() =>
            {
                // Set at subscription and cleared by Finally on success, failure or
                // unsubscription.
                IsLoggingIn = true;
                return ApiClient.LogIn(usernameOrEmail, password, twoFactorChallengeHandler)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(ghUser =>
                    {
                        // Each sign-in makes a new user account rather than updating the previous
                        // one.
                        User = new Account(this, ghUser, avatarProvider);
                        IsLoggedIn = true;
                    })
                    .SelectMany(_ => LoadOrganizations())
                    .Select(_ => AuthenticationResult.Success)
                    .Catch<AuthenticationResult, TwoFactorRequiredException>(ex =>
                    {
                        // Two-factor failures become VerificationFailure here, ahead of the
                        // AuthorizationException handler below; errors of any other type reach the
                        // subscriber.
                        log.Info("Two-factor verification for {0} failed", Address.WebUri);
                        return Observable.Return(AuthenticationResult.VerificationFailure);
                    })
                    .Catch<AuthenticationResult, AuthorizationException>(ex =>
                    {
                        log.Info("Signing in to {0} failed", Address.WebUri);
                        return Observable.Return(AuthenticationResult.CredentialFailure);
                    })
                    .Finally(() => IsLoggingIn = false);
            });
        }

        IObservable<Unit> LoadOrganizations()
        {
            // All organizations are gathered into one list so the accounts are rebuilt in a single
            // pass on the main thread.
            return ApiClient.GetOrganizations()
                .ToList()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(UpdateAccounts)
                .SelectUnit();
        }

        // Accounts already shown are updated in place (tiles and selections hold them by
        // reference); new organizations get new accounts and those the user left are dropped.
        void UpdateAccounts(IList<GitHubOrganization> organizations)
        {
            // Matched by Id: if org 7 is already shown, its account is updated and kept; ToList
            // runs every lookup before Organizations, which they read, is cleared.
            var current = organizations.Select(org =>
            {
                var existing = Organizations.FirstOrDefault(x => x.Id == org.Id);
                if (existing == null)
                    return new Account(this, org, avatarProvider);
                existing.Update(org);
                return existing;
            }).ToList();

            // Suppressing notifications lets listeners see one reset instead of a clear followed
            // by each add.
            using (Organizations.SuppressChangeNotifications())
            {
                Organizations.Clear();
                Organizations.AddRange(current);
            }

            using (Accounts.SuppressChangeNotifications())
            {
                Accounts.Clear();
                // The user comes first, ahead of the organizations.
                Accounts.Add(User);
                Accounts.AddRange(current);
            }
        }

        static IObservable<TwoFactorChallengeResult> AskForTwoFactorCode(TwoFactorRequiredException exception)
        {
            var error = new TwoFactorRequiredUserError(exception);
            // The user error is raised for the UI; choosing retry hands back the challenge result
            // it collected, and any other choice yields null.
            return error.Throw()
                .Select(result => result == RecoveryOptionResult.RetryOperation ? error.ChallengeResult : null);
        }
    }
}
