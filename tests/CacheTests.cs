/*
 * Exercises the application's persisted caches against SQLite blob caches kept in a per-test temp
 * folder. In most tests one SharedCache is opened, written through the code under test and
 * disposed, and then a second SharedCache is opened on the same folder to act as the next session.
 * Logins, user settings, a ReactiveUI property bound to the cache, the stale and expiry rules of
 * GetAndRefreshObject, repositories kept on sign-out, and the move of old shared caches into a
 * host cache are all checked this way. The nested TempBlobCacheFactory sends every cache path into
 * the folder, and CommandLineTests reuses it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.Serialization;
using Akavache;
using Akavache.Sqlite3;
using GitHub.Api;
using GitHub.Cache;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.Models;
using GitHub.ViewModels;
using ReactiveUI;
using Xunit;

namespace GitHub.Tests
{
    // Caches and settings (jobs: credential helper, log in from cached credentials, config, source list
    // layout kept between runs, mentions cache, local repositories kept on sign-out, migrate old caches):
    // what is stored comes back in the next session.
    public class CacheTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own cache folder, and
        /// Dispose deletes it.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "caches-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        [Fact]
        public void LoginIsSavedPerHostReadBackEncryptedAndErased()
        {
            // Two hosts, so the test can show that a login saved for one is not returned for the
            // other.
            var dotCom = HostAddress.GitHubDotComHostAddress;
            var enterprise = HostAddress.Create(new Uri("https://ghe.example.com/"));
            using (var shared = new SharedCache(new TempBlobCacheFactory(root)))
            {
                var logins = new LoginCache(shared);
                logins.SaveLogin("monalisa", "hunter2-pw", dotCom).Wait();
                // The login is flushed before the cache is disposed, so the second SharedCache can
                // read it from disk.
                logins.Flush().Wait();
            }

            // Reads every cache file as text and passes only if none contains the plain password.
            Assert.DoesNotContain(Directory.GetFiles(root, "*", SearchOption.AllDirectories), x => File.ReadAllText(x).Contains("hunter2-pw"));
            using (var shared = new SharedCache(new TempBlobCacheFactory(root)))
            {
                var logins = new LoginCache(shared);
                // The login is read back through a new LoginCache; Wait blocks until the
                // observable yields its result.
                var login = logins.GetLoginAsync(dotCom).Wait();
                Assert.Equal("monalisa", login.UserName);
                Assert.Equal("hunter2-pw", login.Password);
                Assert.Null(logins.GetLoginAsync(enterprise).Wait());

                logins.EraseLogin(dotCom).Wait();
                Assert.Null(logins.GetLoginAsync(dotCom).Wait());
            }
        }

        [Fact]
        public void UserSettingsAreSavedAndReloadedAndConfigListsTheDataMembers()
        {
            using (var shared = new SharedCache(new TempBlobCacheFactory(root)))
            {
                var settings = new UserSettingsModel(shared);
                // Refresh loads the stored values; on an empty cache the defaults asserted next
                // apply: usage data on and the "Default" theme.
                settings.Refresh().Wait();
                Assert.True(settings.SendUsageData);
                Assert.Equal("Default", settings.Theme);

                settings.BaseRepositoryDirectory = "/home/monalisa/repos";
                settings.DefaultGitShell = "Git Bash";
                settings.HasRunWelcomeWizard = true;
                settings.SendUsageData = false;
                settings.Theme = "Dark";
                // The save is awaited before the cache is disposed, so the values are on disk for
                // the next session.
                settings.ForceSave().Wait();
            }

            using (var shared = new SharedCache(new TempBlobCacheFactory(root)))
            {
                var settings = new UserSettingsModel(shared);
                settings.Refresh().Wait();
                // The stored directory text comes back unchanged through GetBaseRepositoryPath.
                Assert.Equal("/home/monalisa/repos", settings.GetBaseRepositoryPath());
                Assert.Equal("Git Bash", settings.DefaultGitShell);
                Assert.True(settings.HasRunWelcomeWizard);
                Assert.False(settings.SendUsageData);
                Assert.Equal("Dark", settings.Theme);
            }

            // Reflection lists the properties marked [DataMember], sorted so the check does not
            // depend on reflection order. Theme is not in the list even though it survived the
            // reload above.
            var listed = typeof(UserSettingsModel).GetProperties().Where(x => x.IsDefined(typeof(DataMemberAttribute), false)).Select(x => x.Name);
            Assert.Equal(new[] { "BaseRepositoryDirectory", "CustomShell", "DefaultGitIgnore", "DefaultGitShell", "HasRunWelcomeWizard", "HasSeenTutorial", "SendUsageData" },
                listed.OrderBy(x => x));
        }

        [Fact]
        public void BoundPropertyIsRestoredInTheNextSession()
        {
            using (var shared = new SharedCache(new TempBlobCacheFactory(root)))
            {
                var layout = new Layout();
                // With nothing stored, the default 210 is applied. The subscription is disposed
                // before the cache, so the change to 300 reaches the cache while it is still open.
                using (shared.RestoreAndBindPropertyToCache(layout, x => x.Width, 210d).Subscribe())
                {
                    Assert.Equal(210d, layout.Width);
                    layout.Width = 300d;
                }
            }

            using (var shared = new SharedCache(new TempBlobCacheFactory(root)))
            {
                var layout = new Layout();
                // A new Layout starts at 0, so reading 300 shows the value came from the cache and
                // not from the default.
                using (shared.RestoreAndBindPropertyToCache(layout, x => x.Width, 210d).Subscribe())
                    Assert.Equal(300d, layout.Width);
            }
        }

        [Fact]
        public void CachedObjectIsRefreshedWhenStaleAndFetchedAgainWhenExpired()
        {
            using (var shared = new SharedCache(new TempBlobCacheFactory(root)))
            {
                var fetches = 0;
                // Each call returns the next version (v1, v2, …), so the output shows whether the
                // cache called for fresh data.
                Func<IObservable<string>> fetch = () => Observable.Return("v" + ++fetches);
                var cache = shared.LocalMachine;

                // Trace: the first call finds nothing and fetches v1. The second is inside the
                // one-hour refresh window, so only the cached v1 comes back and fetch is not
                // called.
                Assert.Equal(new[] { "v1" }, cache.GetAndRefreshObject("members", fetch, TimeSpan.FromHours(1), TimeSpan.FromDays(1)).ToList().Wait());
                Assert.Equal(new[] { "v1" }, cache.GetAndRefreshObject("members", fetch, TimeSpan.FromHours(1), TimeSpan.FromDays(1)).ToList().Wait());
                // Stale: the cached value, then the fresh one, stored this time with no lifetime left.
                Assert.Equal(new[] { "v1", "v2" }, cache.GetAndRefreshObject("members", fetch, TimeSpan.Zero, TimeSpan.Zero).ToList().Wait());
                // That v2 entry has already expired, so it is not emitted; only a new fetch, v3,
                // comes back.
                Assert.Equal(new[] { "v3" }, cache.GetAndRefreshObject("members", fetch, TimeSpan.FromHours(1), TimeSpan.FromDays(1)).ToList().Wait());
            }
        }

        [Fact]
        public void SigningOutKeepsOnlyTheLocalRepositoriesForTheNextStart()
        {
            var api = HostAddress.GitHubDotComHostAddress.ApiUri;
            // Both the GitHub and the enterprise host slots are given the same host at the public
            // address.
            var host = WorkspaceJobTests.Fake.Of<IRepositoryHost>(("get_Address", _ => HostAddress.GitHubDotComHostAddress));
            var hosts = WorkspaceJobTests.Fake.Of<IRepositoryHosts>(("get_GitHubHost", _ => host), ("get_EnterpriseHost", _ => host));
            var app = WorkspaceJobTests.Fake.Of<IAppContext>();
            // There are three repositories: team is hosted and has a local clone, site is hosted
            // only, and notes is local only. The two with a local .git path are expected to
            // survive sign-out.
            var team = new CachedRepository { Name = "team", Owner = "acme", Id = 1, HostUri = api, IsPrivate = true, IsCollaborator = true, CloneUrl = "https://github.com/acme/team.git", LocalDotGitPath = "/src/team/.git" };
            var remoteOnly = new CachedRepository { Name = "site", Owner = "acme", Id = 2, HostUri = api, CloneUrl = "https://github.com/acme/site.git" };
            var local = new CachedRepository { Name = "notes", LocalDotGitPath = "/src/notes/.git" };
            using (var shared = new SharedCache(new TempBlobCacheFactory(root)))
            {
                var tracked = new TrackedRepositories(new RepositoryCache(shared, app, hosts));
                foreach (var repository in new[] { team, remoteOnly, local })
                    tracked.Merge(new RepositoryModel(repository, app)).Wait();

                // As the dashboard does when the host signs out.
                tracked.SaveAndReloadLocalsOnly(host).Wait();
                tracked.Dispose();
            }

            using (var shared = new SharedCache(new TempBlobCacheFactory(root)))
            {
                var nextStart = new TrackedRepositories(new RepositoryCache(shared, app, hosts));
                // ReloadFromCache fills Repositories from what the previous session saved.
                nextStart.ReloadFromCache().Wait();
                Assert.Equal(new[] { "notes", "team" }, nextStart.Repositories.Select(x => x.Name).OrderBy(x => x));
                // The kept team repository must have lost every hosted attribute: not hosted, not
                // private, not a collaborator, and no host address.
                Assert.All(nextStart.Repositories, x => Assert.False(x.IsHosted || x.IsPrivate || x.IsCollaborator || x.HostUri != null));
                nextStart.Dispose();
            }
        }

        // Migrate old caches (the start-up's PrepareUserSettings step): the shared caches of an
        // older version become the public host's, and its cached repositories get the host's address.
        [Fact]
        public void OldSharedCachesMoveToThePublicHostWhoseRepositoriesGetItsAddress()
        {
            // The previous value is kept so the finally block can restore it for other tests.
            var previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // Mono takes the local application data folder from XDG_DATA_HOME.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", root);
            // The factory is rooted at ApplicationDataPath itself, so Rebase maps each path back
            // onto that same folder.
            var blobs = new TempBlobCacheFactory(PersistentBlobCache.ApplicationDataPath);
            try
            {
                using (var old = new SharedCache(blobs))
                {
                    // The old layout keeps repositories in the shared user-account cache, keyed by
                    // the array type's full name and without a host address.
                    old.UserAccount.InsertObject(typeof(GitHubRepositoryModel[]).FullName, new[] { new GitHubRepositoryModel { Id = 7, Name = "mine" } }).Wait();
                    old.LocalMachine.InsertObject("layout", 300).Wait();
                }

                using (var shared = new SharedCache(blobs))
                using (var hostCaches = new HostCacheFactory(blobs))
                    new SharedCacheMigrator(hostCaches, new OperatingSystemFacade(new GitHubEnvironment(new OperatingSystemInfo())), shared).Migrate();

                using (var host = new HostCacheFactory(blobs).Create(HostAddress.GitHubDotComHostAddress))
                {
                    var repository = host.UserAccount.GetObjectAsync<GitHubRepositoryModel[]>(typeof(GitHubRepositoryModel[]).FullName).Wait().Single();
                    // Id, name and host address are compared as one array, so a failure shows all
                    // three; the address is set by the migration.
                    Assert.Equal(new object[] { 7, "mine", GitHubClient.GitHubDotComApiBaseUri }, new object[] { repository.Id, repository.Name, repository.HostUri });
                    Assert.Equal(300, host.LocalMachine.GetObjectAsync<int>("layout").Wait());
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
            }
        }

        /// <summary>
        /// Width raises change notifications, which RestoreAndBindPropertyToCache needs in order to
        /// see the change.
        /// </summary>
        class Layout : ReactiveObject
        {
            double width;

            public double Width
            {
                get { return width; }
                // RaiseAndSetIfChanged notifies only when the new value differs from the old one.
                set { this.RaiseAndSetIfChanged(ref width, value); }
            }
        }

        // Staff mode: toggled on, it is kept for the next start, and it counts only while a staff
        // account is signed in.
        [Fact]
        public void StaffModeIsKeptForTheNextStartAndCountsOnlyForASignedInStaffAccount()
        {
            // One factory serves both sessions, so the second session reads what the first one
            // stored.
            var factory = new TempBlobCacheFactory(root);
            // Builds an accounts list whose GitHub host has a signed-in user with the given staff
            // flag.
            Func<bool, IDashboardAccountsListViewModel> accounts = isStaff => WorkspaceJobTests.Fake.Of<IDashboardAccountsListViewModel>(
                ("get_GitHubHost", _ => WorkspaceJobTests.Fake.Of<IDashboardHostTileViewModel>(("get_Model", __ => WorkspaceJobTests.Fake.Of<IRepositoryHost>(
                    ("get_IsLoggedIn", ___ => true), ("get_User", ___ => WorkspaceJobTests.Fake.Of<IAccount>(("get_IsGitHubStaff", ____ => isStaff))))))));
            // The app context hands out the shared cache for ISharedCache and the accounts list
            // for any other service type.
            Func<SharedCache, bool, FeaturePreview> start = (cache, isStaff) => new FeaturePreview(
                WorkspaceJobTests.Fake.Of<IAppContext>(("GetService", args => (Type)args[0] == typeof(ISharedCache) ? cache : (object)accounts(isStaff))));

            using (var cache = new SharedCache(factory))
            {
                var preview = start(cache, true);
                Assert.False(preview.IsStaffModeEnabled);
                // The toggle returns true here, the state it has just turned on.
                Assert.True(preview.ToggleStaffMode());
                Assert.True(preview.IsStaffModeEnabled);
            }

            using (var cache = new SharedCache(factory))
            {
                Assert.True(start(cache, true).IsStaffModeEnabled);
                // The stored setting is the same, but with a non-staff user staff mode does not
                // count.
                Assert.False(start(cache, false).IsStaffModeEnabled);
            }
        }

        // Opens the cache files under the test's temp folder instead of the application-data folder.
        internal sealed class TempBlobCacheFactory : IBlobCacheFactory
        {
            readonly string root;

            public TempBlobCacheFactory(string root)
            {
                this.root = root;
            }

            public IBlobCache CreateBlobCache(string path)
            {
                return new SQLitePersistentBlobCache(Rebase(path));
            }

            public ISecureBlobCache CreateSecureBlobCache(string path)
            {
                // The secure cache is an encrypted SQLite file, which is why the plain-text scan
                // in the login test finds no password.
                return new SQLiteEncryptedBlobCache(Rebase(path));
            }

            string Rebase(string path)
            {
                // Example: with ApplicationDataPath A and a path A/x/blobs, the A prefix is cut
                // and the leading separator trimmed, giving root/x/blobs. Every path passed in is
                // assumed to start with A.
                return Path.Combine(root, path.Substring(PersistentBlobCache.ApplicationDataPath.Length).TrimStart(Path.DirectorySeparatorChar));
            }
        }
    }
}
