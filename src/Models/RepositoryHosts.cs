/*
 * Holds the program's three repository hosts as one shared MEF part. The GitHub host is made once
 * by the host factory, and the host for local repositories is made directly. The enterprise host
 * starts as a disconnected placeholder. The enterprise host is bound to the shared cache by its
 * web address: the placeholder is stored as null, and a stored address is turned back into a host
 * through the same factory. The setter replaces null with the placeholder, so every reader gets a
 * host object. LogInToRepository, in the other part of this class, uses the login cache kept here.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Api;
using GitHub.Cache;
using GitHub.Helpers;
using NLog;
using ReactiveUI;

namespace GitHub.Models
{
    [Export(typeof(IRepositoryHosts))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class RepositoryHosts : ReactiveObject, IRepositoryHosts
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The enterprise host while no enterprise server is signed in to.
        /// </summary>
        public static readonly IRepositoryHost DisconnectedRepositoryHost = new DisconnectedHost();

        readonly ILoginCache loginCache;
        /// <summary>
        /// Starts as the placeholder so that EnterpriseHost has a value before the cache binding
        /// restores a stored address.
        /// </summary>
        IRepositoryHost enterpriseHost = DisconnectedRepositoryHost;

        [ImportingConstructor]
        public RepositoryHosts(IRepositoryHostFactory repositoryHostFactory, ISharedCache sharedCache, ILoginCache loginCache)
        {
            Ensure.ArgumentNotNull(repositoryHostFactory, nameof(repositoryHostFactory));
            Ensure.ArgumentNotNull(sharedCache, nameof(sharedCache));
            Ensure.ArgumentNotNull(loginCache, nameof(loginCache));

            this.loginCache = loginCache;
            // The GitHub host is created here and cannot be replaced afterwards, because its
            // setter is private and nothing else in the class assigns it.
            GitHubHost = repositoryHostFactory.Create(HostAddress.GitHubDotComHostAddress);
            LocalRepositoriesHost = new LocalRepositoriesHost();

            // The enterprise server is kept by its web address, so the next start has it again (and
            // signs in to it with the stored login).
            sharedCache.RestoreAndBindPropertyToCache(this, x => x.EnterpriseHost,
                    host => host == DisconnectedRepositoryHost ? null : host.Address.WebUri.ToString(),
                    address => address == null
                        ? DisconnectedRepositoryHost
                        : repositoryHostFactory.Create(HostAddress.Create(new Uri(address))),
                    (string)null)
                .Subscribe(_ => { }, ex => log.Warn("Failed to keep the enterprise server.", ex));
        }

        public IRepositoryHost GitHubHost { get; private set; }

        public IRepositoryHost EnterpriseHost
        {
            get { return enterpriseHost; }
            // Null becomes the placeholder, so setting null and setting DisconnectedRepositoryHost
            // are the same thing. The change is raised only when the stored host really differs,
            // and the constructor's binding follows this property by name.
            set { this.RaiseAndSetIfChanged(ref enterpriseHost, value ?? DisconnectedRepositoryHost); }
        }

        public IRepositoryHost LocalRepositoriesHost { get; private set; }

        public bool IsLoggedInToAnyHost
        {
            // The local repositories host is not counted. The placeholder always reports false, so
            // with no enterprise server this reads the GitHub host alone.
            get { return GitHubHost.IsLoggedIn || EnterpriseHost.IsLoggedIn; }
        }

        /// <summary>
        /// Placeholder host that does nothing. Each login attempt ends at once with
        /// CredentialFailure, and log out and both refreshes end at once with a single Unit. It
        /// reports itself as logged out and as neither GitHub, enterprise nor local. Its title is
        /// empty, its API client, cache and user are null, and its organization and account lists
        /// are empty lists rather than null. Its address uses a reserved .invalid name, so it never
        /// matches a real server's address.
        /// </summary>
        sealed class DisconnectedHost : ReactiveObject, IRepositoryHost
        {
            // A name that can't be registered (RFC 2606), so no URL belongs to this host.
            static readonly HostAddress address = HostAddress.Create(new Uri("https://disconnected.invalid/"));

            public DisconnectedHost()
            {
                Organizations = new ReactiveList<IAccount>();
                Accounts = new ReactiveList<IAccount>();
            }

            public HostAddress Address { get { return address; } }
            public IApiClient ApiClient { get { return null; } }
            public IHostCache Cache { get { return null; } }
            public bool IsGitHub { get { return false; } }
            public bool IsEnterprise { get { return false; } }
            public bool IsLocal { get { return false; } }
            public bool IsLoggedIn { get { return false; } }
            public bool IsLoggingIn { get { return false; } }
            public string Title { get { return ""; } }
            public IAccount User { get { return null; } }
            public ReactiveList<IAccount> Organizations { get; private set; }
            public ReactiveList<IAccount> Accounts { get; private set; }

            public IObservable<AuthenticationResult> LogIn(string usernameOrEmail, string password)
            {
                return Observable.Return(AuthenticationResult.CredentialFailure);
            }

            public IObservable<AuthenticationResult> LogInFromCache()
            {
                return Observable.Return(AuthenticationResult.CredentialFailure);
            }

            public IObservable<Unit> LogOut()
            {
                return Observable.Return(Unit.Default);
            }

            public IObservable<Unit> Refresh()
            {
                return Observable.Return(Unit.Default);
            }

            public IObservable<Unit> Refresh(Func<IRepositoryHost, IObservable<Unit>> refreshTrackedRepositoriesFunc)
            {
                return Observable.Return(Unit.Default);
            }
        }
    }
}
