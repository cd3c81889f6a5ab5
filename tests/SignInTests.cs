/*
 * Signs in and out of two hosting servers started in the constructor, one on the port of the
 * public service's address and one on a port the system picks, each seeded from its own data.json.
 * Every test builds RepositoryHosts from the shared caches kept in fields; a second StartHosts
 * over the same caches stands for the program's next start, so remembered logins and enterprise
 * servers can be checked. Browser puts every opened URL in the shared opened list. Dispose stops
 * both servers, closes the cache and deletes the temp folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GitHub.Api;
using GitHub.Cache;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.Models;
using GitHub.Models.Repositories;
using GitHub.Plugins;
using GitHub.PortableGit.Helpers;
using GitHub.Services;
using GitHub.ViewModels;
using HostingService;
using Microsoft.Win32;
using Octokit;
using ReactiveUI;
using ReactiveUI.Xaml;
using Xunit;

namespace GitHub.Tests
{
    // Signing in to and out of the public service and an enterprise server (sign in, two-factor
    // prompt, sign out; the accounts' repositories listed for cloning; publishing under a taken name;
    // the post-login tasks; an added repository takes its details from the signed-in host and is
    // registered with Visual Studio's Team Explorer) through RepositoryHosts and the sign-in view models,
    // against stand-in servers on 127.0.0.1. The public service is the stand-in at GITHUB_HOST_URL
    // (./test.sh sets it).
    public class SignInTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" form keeps each test's caches and server folders apart.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "signin-" + Guid.NewGuid().ToString("N"));
        readonly HostingServer dotCom;
        readonly HostingServer enterprise;
        readonly SharedCache sharedCache;
        readonly LoginCache loginCache;
        readonly RepositoryHostFactory hostFactory;
        /// <summary>
        /// URLs the view models ask the browser to open, in order; every Browser made here appends
        /// to this one list.
        /// </summary>
        readonly List<Uri> opened = new List<Uri>();

        public SignInTests()
        {
            var publicAddress = HostAddress.GitHubDotComHostAddress.WebUri;
            Assert.True(publicAddress.IsLoopback, "GITHUB_HOST_URL must name the stand-in on 127.0.0.1 (./test.sh sets it)");
            // The public server takes the port of the public address, so the public host's
            // requests reach it.
            dotCom = StartServer("dotcom", publicAddress.Port);
            // Port 0 lets the system choose a free port; tests read the chosen address from
            // BaseUri.
            enterprise = StartServer("enterprise", 0);

            var blobCacheFactory = new CacheTests.TempBlobCacheFactory(Path.Combine(root, "caches"));
            sharedCache = new SharedCache(blobCacheFactory);
            // The login cache sits on the shared cache, so a login saved by one RepositoryHosts is
            // seen by the next StartHosts.
            loginCache = new LoginCache(sharedCache);
            // No avatar provider: its images are WPF types, which Mono lacks.
            hostFactory = new RepositoryHostFactory(new ApiClientFactory(), new HostCacheFactory(blobCacheFactory), loginCache, null);
        }

        public void Dispose()
        {
            dotCom.Dispose();
            enterprise.Dispose();
            // The cache is closed before its folder under root is deleted.
            sharedCache.Dispose();
            Directory.Delete(root, true);
        }

        HostingServer StartServer(string name, int port)
        {
            var folder = Path.Combine(root, name);
            Directory.CreateDirectory(folder);
            var data = new ServiceData();
            // octo's plan allows one private repository; the account test reads it as "of 1" and
            // the last creation in the clone test exceeds it.
            data.Users.Add(new UserRecord { Login = "octo", Password = "secret", Name = "Octo Cat", Email = "octo@example.com", PrivateRepos = 1 });
            // guard has SMS two-factor, and only this code passes the challenge.
            data.Users.Add(new UserRecord { Login = "guard", Password = "pw", TwoFactor = "sms", TwoFactorCode = "123456" });
            // octo is a member of acme, so both appear as accounts after octo signs in.
            data.Organizations.Add(new OrganizationRecord { Login = "acme", Members = { "octo" }, PrivateRepos = 5 });
            data.Save(Path.Combine(folder, "data.json"));
            var server = new HostingServer(folder, port);
            server.Start();
            return server;
        }

        // A new start of the program: the hosts as the shared caches left them.
        RepositoryHosts StartHosts()
        {
            // Each call gives hosts built fresh from the same factory and caches, so only what the
            // caches hold carries over.
            return new RepositoryHosts(hostFactory, sharedCache, loginCache);
        }

        LoginControlViewModel LoginControl(RepositoryHosts hosts)
        {
            // One Browser serves both forms, so a link opened from either lands in opened.
            var browser = new Browser(opened);
            return new LoginControlViewModel(hosts,
                new LoginToGitHubViewModel(hosts, browser),
                new LoginToGitHubForEnterpriseViewModel(hosts, hostFactory, new EnterpriseProbe(), browser));
        }

        [Fact]
        public async Task PublicServiceSignInChecksThePasswordIsKeptForTheNextStartAndSignOutForgetsIt()
        {
            var hosts = StartHosts();
            var control = LoginControl(hosts);
            var results = new List<AuthenticationResult>();
            // results collects each result the control publishes, failures included.
            control.AuthenticationResults.Subscribe(results.Add);
            var form = control.GitHubLogin;
            Assert.Equal(LoginMode.DotComOrEnterprise, control.LoginMode);
            // CanLogin stays false until a name and password are entered.
            Assert.False(((LoginTabViewModel)form).CanLogin);

            form.UsernameOrEmail = "octo";
            form.Password = "wrong";
            // A wrong password is reported as CredentialFailure; the error shows and the host
            // stays signed out.
            Assert.Equal(AuthenticationResult.CredentialFailure, await form.Login.ExecuteAsync());
            Assert.True(form.ShowLogInFailedError);
            Assert.False(hosts.GitHubHost.IsLoggedIn);

            form.Password = "secret";
            Assert.Equal(AuthenticationResult.Success, await form.Login.ExecuteAsync());
            Assert.False(form.ShowLogInFailedError);
            Assert.Equal("CredentialFailure Success", string.Join(" ", results));
            Assert.True(hosts.IsLoggedInToAnyHost);
            Assert.Equal("octo", hosts.GitHubHost.User.Login);
            // The signed-in user comes first, then its organization.
            Assert.Equal(new[] { "octo", "acme" }, hosts.GitHubHost.Accounts.Select(a => a.Login));
            Assert.True(hosts.GitHubHost.Accounts.All(a => a.IsGitHub && !a.IsEnterprise));
            // Once signed in to the public service, only the enterprise form is offered.
            Assert.Equal(LoginMode.EnterpriseOnly, control.LoginMode);

            form.ForgotPassword.Execute(null);
            // The reset page is relative to the public server's BaseUri; Single shows this one
            // link was the only page opened.
            Assert.Equal(new Uri(dotCom.BaseUri, "password_reset"), opened.Single());
            await control.Reset();
            // Reset clears the typed password.
            Assert.Null(form.Password);

            // Fresh hosts over the same caches can sign in from the remembered login alone.
            var nextStart = StartHosts().GitHubHost;
            Assert.Equal(AuthenticationResult.Success, await nextStart.LogInFromCache());
            Assert.Equal("octo", nextStart.User.Login);

            await nextStart.LogOut();
            Assert.False(nextStart.IsLoggedIn);
            Assert.Empty(nextStart.Accounts);
            // LogOut removes the cached login, so a further start fails with CredentialFailure.
            Assert.Null(await loginCache.GetLoginAsync(HostAddress.GitHubDotComHostAddress));
            Assert.Equal(AuthenticationResult.CredentialFailure, await StartHosts().GitHubHost.LogInFromCache());
        }

        [Fact]
        public async Task TwoFactorChallengeIsAnsweredInTheDialogAndAWrongCodeFailsVerification()
        {
            var hosts = StartHosts();
            var form = LoginControl(hosts).GitHubLogin;
            var dialog = new TwoFactorDialogViewModel();
            // The first challenge gets a wrong code, the second the right one; Dequeue throws if a
            // third is asked.
            var codes = new Queue<string>(new[] { "000000", "123456" });
            var asked = new List<TwoFactorType>();

            // The shell's handler: the dialog shows, the user types the code and presses OK.
            using (UserError.RegisterHandler<TwoFactorRequiredUserError>(error => Observable.Create<RecoveryOptionResult>(observer =>
            {
                // The answer is subscribed before OK is pressed, so the dialog's result is not
                // missed.
                var answer = dialog.Show(error).Subscribe(observer);
                asked.Add(dialog.TwoFactorType);
                Assert.True(dialog.IsShowing);
                dialog.AuthenticationCode = codes.Dequeue();
                dialog.OkCommand.Execute(null);
                return answer;
            })))
            {
                form.UsernameOrEmail = "guard";
                form.Password = "pw";
                // A wrong code gives VerificationFailure and its own error, not the password
                // error.
                Assert.Equal(AuthenticationResult.VerificationFailure, await form.Login.ExecuteAsync());
                Assert.True(form.ShowTwoFactorAuthFailedError);
                Assert.False(hosts.GitHubHost.IsLoggedIn);

                // The same fields again; this challenge receives the right code.
                Assert.Equal(AuthenticationResult.Success, await form.Login.ExecuteAsync());
                Assert.False(form.ShowTwoFactorAuthFailedError);
                Assert.Equal("guard", hosts.GitHubHost.User.Login);
            }

            // Two challenges in all, both of the SMS type from guard's record.
            Assert.Equal("Sms Sms", string.Join(" ", asked));
            Assert.False(dialog.IsShowing);
        }

        // The signed-in account in the options (manage plan, sign out): its plan use is shown, Manage
        // opens the account's billing page and Sign out signs the host out.
        [Fact]
        public async Task SignedInAccountShowsItsPlanOpensBillingAndSignsOut()
        {
            var hosts = StartHosts();
            await hosts.GitHubHost.LogIn("octo", "secret");
            // The services LoggedInUserViewModel takes from the app context: the hosts and a
            // recording browser.
            var services = new Dictionary<Type, object> { { typeof(IRepositoryHosts), hosts }, { typeof(IBrowser), new Browser(opened) } };
            var account = new LoggedInUserViewModel(WorkspaceJobTests.Fake.Of<IAppContext>(("GetService", args => services[(Type)args[0]])), hosts.GitHubHost);

            Assert.Equal("octo", account.Username);
            // The plan text includes the user's private repository limit of 1.
            Assert.Contains("of 1", account.PlanDescription);
            account.ManageCommand.Execute(null);
            Assert.Equal(new Uri(dotCom.BaseUri, "account/billing"), opened.Single());

            account.LogoutCommand.Execute(null);
            // Sign out completes asynchronously, so the host's state is polled for up to 10
            // seconds.
            Assert.True(SpinWait.SpinUntil(() => !hosts.GitHubHost.IsLoggedIn, TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public async Task EnterpriseServerIsProbedSignedInToRememberedAndSignedOutOf()
        {
            var hosts = StartHosts();
            var control = LoginControl(hosts);
            var form = (LoginToGitHubForEnterpriseViewModel)control.EnterpriseLogin;
            form.UsernameOrEmail = "octo";
            form.Password = "secret";
            form.EnterpriseUrl = "not a server address";
            // Text that is not an address keeps Login disabled even with a name and password.
            Assert.False(form.CanLogin);

            // Nothing listens on port 1: no result, the "can't connect" message instead.
            form.EnterpriseUrl = "http://127.0.0.1:1/";
            // The failed connection ends Login without any result; ToList collects none.
            Assert.Empty(await form.Login.ExecuteAsync().ToList());
            Assert.True(form.ShowConnectingToHostFailed);
            // The enterprise host stays the disconnected one after the failure.
            Assert.Same(RepositoryHosts.DisconnectedRepositoryHost, hosts.EnterpriseHost);

            // The server's real address, including the port the system chose.
            form.EnterpriseUrl = enterprise.BaseUri.ToString();
            Assert.Equal(AuthenticationResult.Success, await form.Login.ExecuteAsync());
            Assert.False(form.ShowConnectingToHostFailed);
            var host = hosts.EnterpriseHost;
            Assert.True(host.IsEnterprise && host.IsLoggedIn);
            Assert.Equal(enterprise.BaseUri, host.Address.WebUri);
            Assert.Equal(new[] { "octo", "acme" }, host.Accounts.Select(a => a.Login));
            Assert.True(host.User.IsEnterprise);
            // Signing in to the enterprise server leaves the public host signed out and offers
            // only the public form.
            Assert.False(hosts.GitHubHost.IsLoggedIn);
            Assert.Equal(LoginMode.DotComOnly, control.LoginMode);

            var nextStart = StartHosts();
            // The next start remembers the enterprise server's address as well as its login.
            Assert.Equal(enterprise.BaseUri, nextStart.EnterpriseHost.Address.WebUri);
            Assert.Equal(AuthenticationResult.Success, await nextStart.EnterpriseHost.LogInFromCache());

            // Signing out as the account list does: the server is forgotten as well.
            await nextStart.EnterpriseHost.LogOut();
            // Setting null puts back DisconnectedRepositoryHost, and a further start no longer
            // knows the server.
            nextStart.EnterpriseHost = null;
            Assert.Same(RepositoryHosts.DisconnectedRepositoryHost, nextStart.EnterpriseHost);
            Assert.Same(RepositoryHosts.DisconnectedRepositoryHost, StartHosts().EnterpriseHost);
            Assert.Null(await loginCache.GetLoginAsync(host.Address));
        }

        [Fact]
        public async Task AccountsListTheirRepositoriesForCloningAndATakenNameOrAPrivateOneOverThePlanIsRefused()
        {
            var host = StartHosts().GitHubHost;
            Assert.Equal(AuthenticationResult.Success, await host.LogIn("octo", "secret"));
            await host.ApiClient.CreateRepository(new GitHubRepository("mine", null, false, true, true, true), "octo", true);
            await host.ApiClient.CreateRepository(new GitHubRepository("tools", null, false, true, true, true), "acme", false);

            // What the clone tab loads for each account: a user's own repositories (with those of its
            // organizations), an organization's by its login.
            var listed = new Dictionary<string, string[]>();
            foreach (var account in host.Accounts)
            {
                // A user account lists its own and its organizations' repositories; an
                // organization lists by its login.
                var repositories = account.IsUser
                    ? account.Host.ApiClient.GetCurrentUserRepositoriesStreamed()
                    : account.Host.ApiClient.GetOrganizationRepositoriesStreamed(account.Login);
                listed[account.Login] = (await repositories.ToList()).Select(r => r.FullName).OrderBy(n => n).ToArray();
            }
            // As a member of acme, octo sees acme/tools along with its own repository; names are
            // sorted for the comparison.
            Assert.Equal(new[] { "acme/tools", "octo/mine" }, listed["octo"]);
            Assert.Equal(new[] { "acme/tools" }, listed["acme"]);

            // Mine differs from the existing mine only in case and is still refused as taken.
            var taken = await Assert.ThrowsAsync<RepositoryExistsException>(async () =>
                await host.ApiClient.CreateRepository(new GitHubRepository("Mine", null, false, true, true, true), "octo", true));
            UserError shown = null;
            // The handler records the shown error and cancels, so Throw returns within this block.
            using (UserError.RegisterHandler(error =>
            {
                shown = error;
                return Observable.Return(RecoveryOptionResult.CancelOperation);
            }))
            {
                // Turns the server's refusal into the user error the publish screen shows.
                PublishRepositoryUserError.Throw(taken);
            }
            Assert.IsType<PublishRepositoryUserError>(shown);
            Assert.Contains("already a repository with this name", shown.ErrorCauseOrResolution);

            // secret1 uses octo's one private repository, so secret2 exceeds the quota.
            await host.ApiClient.CreateRepository(new GitHubRepository("secret1", null, true, true, true, true), "octo", true);
            await Assert.ThrowsAsync<PrivateRepositoryQuotaExceededException>(async () =>
                await host.ApiClient.CreateRepository(new GitHubRepository("secret2", null, true, true, true, true), "octo", true));
        }

        [Fact]
        public async Task SignInFillsTheBlankGitNameAndEmailFromTheAccountMendsTheGitConfigAndSetsUpSsh()
        {
            // git's global (and XDG and system) configuration in the test's folder, not the user's.
            var home = Path.Combine(root, "home");
            var gitConfigFile = Path.Combine(home, ".gitconfig");
            Directory.CreateDirectory(home);
            File.WriteAllText(gitConfigFile, "[http]\n\tproxy = \n");
            var levels = new[] { LibGit2Sharp.ConfigurationLevel.Global, LibGit2Sharp.ConfigurationLevel.Xdg, LibGit2Sharp.ConfigurationLevel.System };
            // Global, XDG and system configuration all resolve to the test's home folder; finally
            // resets them with null.
            foreach (var level in levels)
                LibGit2Sharp.GlobalSettings.SetConfigSearchPaths(level, home);
            try
            {
                var hosts = StartHosts();
                var os = new OperatingSystemFacade(new GitHubEnvironment(new OperatingSystemInfo()));
                var configs = new ConfigurationFactory(new PortableGitManager(os, new ProgramInfo(), new ZipFileArchive()), os);
                var sshSetUps = new List<IApiClient>();
                // Records which API client the SSH set-up receives.
                var ssh = WorkspaceJobTests.Fake.Of<IGitHubSshManager>(("InitializeAndStartSshAgent", args =>
                {
                    sshSetUps.Add((IApiClient)args[0]);
                    return Observable.Return(Unit.Default);
                }));
                var app = WorkspaceJobTests.Fake.Of<IAppContext>();
                var initializer = new ApplicationShellInitializer(new DashboardAccountsListViewModel(hosts, app), ssh,
                    new GitConfigSanitizer(configs), new GitConfig(new KeyedOperationQueue(), configs), app);
                var gitEnsured = 0;
                // The post-login handler counts its runs; none happen before the sign in.
                initializer.SetupPostLoginHandler(() => { gitEnsured++; return Observable.Return(Unit.Default); });
                Assert.Equal(0, gitEnsured);

                Assert.Equal(AuthenticationResult.Success, await hosts.GitHubHost.LogIn("octo", "secret"));

                // The config is mended in the background after sign in, so the file is polled for
                // up to 10 seconds.
                Assert.True(SpinWait.SpinUntil(() => !File.ReadAllText(gitConfigFile).Contains("proxy"), TimeSpan.FromSeconds(10)));
                Assert.Equal(1, gitEnsured);
                // SSH is set up once, with the signed-in host's own API client.
                Assert.Same(hosts.GitHubHost.ApiClient, sshSetUps.Single());
                using (var config = configs.CreateGlobalConfiguration())
                {
                    // The blank git name and email take the account's name and email from the
                    // server data.
                    Assert.Equal("Octo Cat", config.GetValueOrDefault<string>("user.name"));
                    Assert.Equal("octo@example.com", config.GetValueOrDefault<string>("user.email"));
                }
            }
            finally
            {
                foreach (var level in levels)
                    LibGit2Sharp.GlobalSettings.SetConfigSearchPaths(level, null);
            }
        }

        // Register added repos with Team Explorer: the source list hands the added repository
        // to the plugin manager's handlers; one writes it under each installed IDE version's key in
        // the current user's registry (Mono keeps it under the home folder), the other fills in what
        // the signed-in host knows of it.
        [Fact]
        public async Task AddedRepositoryIsRegisteredWithTeamExplorerAndTakesItsDetailsFromTheHost()
        {
            var hosts = StartHosts();
            await hosts.GitHubHost.LogIn("octo", "secret");
            await hosts.GitHubHost.ApiClient.CreateRepository(new GitHubRepository("mine", null, false, true, true, true), "octo", true);
            var work = Path.Combine(root, "mine");
            using (var repository = new LibGit2Sharp.Repository(LibGit2Sharp.Repository.Init(work)))
                repository.Network.Remotes.Add("origin", dotCom.BaseUri + "octo/mine.git");
            LibGit2Sharp.Repository.Init(Path.Combine(root, "local"));
            const string ide = @"Software\Microsoft\VisualStudio";
            const string installed = ide + @"\12.0\TeamFoundation\GitSourceControl\Repositories";
            // As an installed 12.0 would have it; the outermost key made here goes again afterwards.
            var created = new[] { @"Software\Microsoft", ide, ide + @"\12.0" }.First(k => Registry.CurrentUser.OpenSubKey(k) == null);
            // CreateSubKey makes every missing key on the path; the returned key is only closed.
            Registry.CurrentUser.CreateSubKey(installed).Dispose();
            try
            {
                var appContext = WorkspaceJobTests.Fake.Of<IAppContext>();
                // The composition container builds the plugin manager with both repository
                // handlers and the registry access.
                var parts = new CompositionContainer(new TypeCatalog(typeof(PluginManager), typeof(TeamExplorerRepositoryHandler), typeof(GitHubRepositoryHandler), typeof(WindowsRegistry)));
                parts.ComposeExportedValue<IRepositoryHosts>(hosts);
                parts.ComposeExportedValue(appContext);
                // The tracked list's cache save is answered at once, so adding does not wait on
                // storage.
                var tracked = new TrackedRepositories(WorkspaceJobTests.Fake.Of<IRepositoryCache>(("SaveToCache", _ => Observable.Return(Unit.Default))));
                var sourceList = new SourceList(new RepositoryModelFactory(appContext, new RepositoryFactory()), tracked, new RepositoryDiscoverer(),
                    new Lazy<ISourceListViewModel>(() => WorkspaceJobTests.Fake.Of<ISourceListViewModel>()), new Lazy<IAddOrCreatePopupViewModel>(() => null),
                    new Lazy<IDashboardViewModel>(() => null),
                    new OperatingSystemFacade(new GitHubEnvironment(new OperatingSystemInfo())), parts.GetExportedValue<IPluginManager>(), new MessageBus());

                // As for several folders at once (welcome wizard, scan, drop); the dashboard (a WPF
                // type) is not needed on that path.
                await sourceList.AddRepositories(new[] { work, Path.Combine(root, "local") });

                // The key is the SHA-1 of the lower-case path in UTF-16, as the IDE names it.
                var key = BitConverter.ToString(SHA1.Create().ComputeHash(Encoding.Unicode.GetBytes(work.ToLowerInvariant()))).Replace("-", "");
                // Name is the folder's name and Path the working folder with a trailing separator.
                using (var entry = Registry.CurrentUser.OpenSubKey(installed + @"\" + key))
                    Assert.Equal(new object[] { "mine", work + Path.DirectorySeparatorChar }, new[] { entry.GetValue("Name"), entry.GetValue("Path") });
                using (var list = Registry.CurrentUser.OpenSubKey(installed))
                {
                    Assert.Equal(2, list.GetSubKeyNames().Length);
                    // RefreshList is set to 1 under the repositories key.
                    Assert.Equal("1", list.GetValue("RefreshList").ToString());
                }
                // No key is written for 11.0, which is not installed here.
                Assert.Null(Registry.CurrentUser.OpenSubKey(ide + @"\11.0"));
                var added = tracked.Repositories.Single(r => r.Name == "mine");
                // The host is the last detail filled in.
                Assert.True(SpinWait.SpinUntil(() => added.RepositoryHost != null, TimeSpan.FromSeconds(30)));
                Assert.True(added.IsHosted);
                Assert.Equal("octo", added.Owner);
                // The repository is owned by octo and tied to the signed-in public host.
                Assert.Same(hosts.GitHubHost, added.RepositoryHost);
            }
            finally
            {
                // Deletes only the keys this test created; false suppresses the error if the key
                // is already gone.
                Registry.CurrentUser.DeleteSubKeyTree(created, false);
            }
        }

        /// <summary>
        /// Records each URL in the shared list instead of opening it.
        /// </summary>
        sealed class Browser : IBrowser
        {
            readonly List<Uri> opened;

            public Browser(List<Uri> opened)
            {
                this.opened = opened;
            }

            public void OpenUrl(Uri url)
            {
                opened.Add(url);
            }
        }
    }
}
