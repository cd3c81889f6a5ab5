/*
 * Drives the shell's and dashboard's view models against interfaces built by the nested Fake
 * proxy, with real git repositories and folders under a per-test temp directory. Each Fake records
 * every call with its arguments in Calls, and answers it from Answers by member name, so a test
 * sets answers first and asserts on Calls afterwards. Answering builds a fake from name/value
 * pairs. OptionsServices and Context put together the IAppContext that the options screen and the
 * welcome wizard take their services from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.Models;
using GitHub.ViewModels;
using ReactiveUI;
using Xunit;

namespace GitHub.Tests
{
    // The shell's and the dashboard's jobs (jobs.md D and E) through their view models: the About
    // screen, the gear menu, the options, the welcome wizard, the scan of a folder, and creating and
    // adding repositories.
    public class ShellJobTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" form gives each test its own folder, because xUnit makes a new instance of
        /// the class for every test.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "shell-jobs-" + Guid.NewGuid().ToString("N"));
        readonly IOperatingSystem os = new OperatingSystemFacade(new GitHubEnvironment(new OperatingSystemInfo()));

        public ShellJobTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            // Files written here, such as git's object files, may be read-only, and
            // Directory.Delete fails on read-only files, so the attributes are reset first.
            foreach (var file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
                File.SetAttributes(file, FileAttributes.Normal);
            Directory.Delete(root, true);
        }

        [Fact]
        public void AboutShowsTheVersionAndOpensTheLogAndSupport()
        {
            var version = new Fake<IAppVersionProvider>();
            // Property reads reach the proxy under their accessor name, so a property is answered
            // under "get_" plus its name.
            version.Answers["get_Version"] = _ => new Version(1, 2, 3, 4);
            version.Answers["get_ShortSha"] = _ => "abc1234";
            var log = new Fake<IAppLogManager>();
            var browser = new Fake<IBrowser>();
            var about = new AboutViewModel(version.Object, new Fake<ISoftwareUpdateViewModel>().Object,
                new Fake<ILicenseViewModel>().Object, log.Object, browser.Object);

            Assert.Equal("Version 1.2.3.4 (abc1234)", about.AppVersionString);
            about.OpenLogCommand.Execute(null);
            about.ContactSupportCommand.Execute(null);

            Assert.Equal(new[] { "SpillTheLogToDesktop" }, log.Calls.Select(c => c.Item1));
            // Single requires exactly one OpenUrl call, and Item2[0] is its URL argument.
            Assert.Contains("contact", browser.Calls.Single(c => c.Item1 == "OpenUrl").Item2[0].ToString());
        }

        [Fact]
        public void GearMenuItemsOpenTheShellsScreensAndCloseTheMenu()
        {
            var shell = new Fake<IShellViewModel>();
            // The command has no can-execute condition, and the subscriber counts how many times
            // it runs.
            var showUpdate = ReactiveCommand.Create();
            var updatesShown = 0;
            showUpdate.Subscribe(_ => updatesShown++);
            shell.Answers["get_ShowSoftwareUpdate"] = _ => showUpdate;
            // Answered with a one-value observable so the menu gets an observable here, not the
            // Fake's default null.
            shell.Answers["AddTutorialRepository"] = _ => Observable.Return(Unit.Default);
            var menu = new OptionsMenu(shell.Object);

            foreach (var item in menu.MenuItems.Items.ToList())
            {
                // The popup is reopened before each item so that each item's closing is checked on
                // its own.
                menu.IsPopupVisible = true;
                item.Execute();
                // Passes when the item closed the popup or is disabled; a disabled item need not
                // close it.
                Assert.False(menu.IsPopupVisible && item.IsEnabled);
            }

            Assert.Equal(new[] { "ShowAbout", "ShowOptions", "ShowLoginView", "AddTutorialRepository" },
                shell.Calls.Select(c => c.Item1).Where(name => !name.StartsWith("get_")));
            Assert.Equal(1, updatesShown);
        }

        [Fact]
        public void ScanAddsEveryRepositoryFoundUnderTheFolder()
        {
            // Only folders holding .git should be found: b/c checks that the scan descends below
            // the first level, and plain/folder has none.
            foreach (var gitDirectory in new[] { "a/.git", "b/c/.git", "plain/folder" })
                Directory.CreateDirectory(Path.Combine(root, gitDirectory));
            var bus = new MessageBus();
            ICollection<string> added = null;
            // The subscription is made before Scan so that the published list is caught.
            bus.Listen<ICollection<string>>("RepositoriesToAdd").Subscribe(x => added = x);

            new ScanViewModel(os, bus).Scan(root);

            // The result arrives asynchronously; SpinUntil polls for up to 10 seconds and returns
            // false on timeout.
            Assert.True(SpinWait.SpinUntil(() => added != null, TimeSpan.FromSeconds(10)));
            // The reported paths are the repository folders (the parents of .git), sorted because
            // the scan's order is not asserted.
            Assert.Equal(new[] { "a", Path.Combine("b", "c") }.Select(p => Path.Combine(root, p)), added.OrderBy(p => p));
        }

        [Fact]
        public void CreatingARepositoryInitsItWithTheChosenGitIgnoreAndAddsItToTheList()
        {
            // The previous value is restored in finally so the process environment is unchanged
            // for other tests.
            var previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // The templates package is extracted under the local application data folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "appdata"));
            try
            {
                var settings = new Fake<IUserSettingsModel>();
                // The new repository goes under this base path, so it lands in root.
                settings.Answers["GetBaseRepositoryPath"] = _ => root;
                var templates = new GitIgnoreTemplatesViewModel(os,
                    new IgnoreTemplatesPackageManager(os, new ProgramInfo(), new ZipFileArchive()), settings.Object);
                // Wait throws on an observable that completes without a value; DefaultIfEmpty
                // makes the wait succeed either way.
                templates.LoadTemplates.ExecuteAsync().DefaultIfEmpty().Wait();
                // Single throws unless exactly one loaded template is named Node.
                templates.SelectedItem = templates.Items.Single(t => t.Name == "Node");
                var sourceList = new Fake<ISourceList>();
                sourceList.Answers["AddRepository"] = _ => Observable.Return(Unit.Default);
                var create = new CreateNewRepositoryViewModel(os, new Fake<IWindows>().Object, new RepositoryFactory(),
                    sourceList.Object, templates, settings.Object);

                create.RepositoryName = "my new repo";
                Assert.Equal("my-new-repo", create.SafeRepositoryName);
                Assert.True(create.CanCreateRepository);
                create.CreateNewRepository.ExecuteAsync().Wait();

                var path = Path.Combine(root, "my-new-repo");
                Assert.True(os.IsGitRepo(path));
                Assert.Contains("node_modules", File.ReadAllText(Path.Combine(path, ".gitignore")));
                // The list receives the full path of the new folder as the first argument of its
                // single AddRepository call.
                Assert.Equal(path, sourceList.Calls.Single(c => c.Item1 == "AddRepository").Item2[0]);
                // The chosen template is saved as the default through the DefaultGitIgnore setter.
                Assert.Equal("Node", settings.Calls.Single(c => c.Item1 == "set_DefaultGitIgnore").Item2[0]);

                // A repository is not created over another one.
                var again = new CreateNewRepositoryViewModel(os, new Fake<IWindows>().Object, new RepositoryFactory(),
                    sourceList.Object, templates, settings.Object);
                again.RepositoryName = "my-new-repo";
                // The folder from the first creation is now a git repository, so the same safe
                // name cannot be created again.
                Assert.False(again.CanCreateRepository);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
            }
        }

        [Fact]
        public void AddingALocalRepositoryTakesOnlyARepositoryAndHandsItToTheList()
        {
            var repository = Path.Combine(root, "repo");
            LibGit2Sharp.Repository.Init(repository);
            var plain = Directory.CreateDirectory(Path.Combine(root, "plain")).FullName;
            var sourceList = new Fake<ISourceList>();
            // Answered with the real check, so the validator sees whether each path is a
            // repository.
            sourceList.Answers["IsPathGitRepository"] = args => os.IsGitRepo((string)args[0]);
            sourceList.Answers["AddRepository"] = _ => Observable.Return(Unit.Default);
            var add = new AddLocalRepositoryViewModel(new Fake<IWindows>().Object, sourceList.Object, os,
                new Lazy<IAddOrCreatePopupViewModel>(() => null));

            add.FullPath = plain;
            // A folder without a repository fails validation, and that failure keeps Add disabled.
            Assert.False(add.IsGitRepositoryValidator.ValidationResult.IsValid);
            Assert.False(add.Add.CanExecute(null));

            add.FullPath = repository;
            Assert.True(add.Add.CanExecute(null));
            add.Add.ExecuteAsync().Wait();
            // The path passes through unchanged as AddRepository's first argument.
            Assert.Equal(repository, sourceList.Calls.Single(c => c.Item1 == "AddRepository").Item2[0]);
        }

        // Saving (Update, and Scan which saves first) can't run under Mono: Update(bool) names WPF's
        // Application, so Mono fails to compile it (FileNotFoundException for PresentationFramework).
        [Fact]
        public void OptionsShowTheSavedSettingsWithTheGitNameAndTheAccountsPrimaryEmail()
        {
            // The git config has a name but an empty email. The test expects the email to come
            // from the account's primary address in OptionsServices instead.
            var gitConfig = Answering<IGitConfig>(("GetNameAndEmail", Observable.Return(Tuple.Create("Mona", ""))));
            var settings = Answering<IUserSettingsModel>(("GetBaseRepositoryPath", root), ("get_DefaultGitShell", "PowerShell"), ("get_SendUsageData", true));
            var options = new OptionsViewModel(Context(OptionsServices(settings, gitConfig)), new Fake<ILoginShell>().Object);

            // Every fake answer is an immediate value or Observable.Return, so the asserts run
            // directly after the refresh without waiting.
            options.RefreshingSettings();

            Assert.Equal("Mona", options.GitName);
            Assert.Equal("mona@example.com", options.GitEmail);
            Assert.Equal(root, options.StorageDirectory);
            // The single shell OptionsServices offers is named PowerShell, matching the saved
            // DefaultGitShell, so it becomes the selection.
            Assert.Equal("PowerShell", options.Shells.SelectedItem.Name);
            Assert.True(options.SendUsageData);
        }

        [Fact]
        public void WelcomeWizardOffersTheRepositoriesInTheUserFolderAndAnnouncesOnlyTheChosenOnes()
        {
            var profile = Path.Combine(root, "home");
            foreach (var name in new[] { "chosen", "unchosen" })
                LibGit2Sharp.Repository.Init(Path.Combine(profile, name));
            Directory.CreateDirectory(Path.Combine(profile, "broken", ".git"));
            Directory.CreateDirectory(Path.Combine(profile, "plain"));
            var saved = new List<string>();
            var gitConfig = new Fake<IGitConfig>();
            // Records the arguments of each save so the test can check that a save happened, and
            // with what values.
            gitConfig.Answers["SaveNameAndEmail"] = args => { saved.AddRange(args.Cast<string>()); return Observable.Return(Unit.Default); };
            ICollection<string> announced = null;
            // MessageBus.Current is process-wide; disposing the subscription stops later
            // publications from reaching this test's variable.
            using (MessageBus.Current.Listen<ICollection<string>>("RepositoriesToAdd").Subscribe(x => announced = x))
            using (var cache = new SharedCache(new CacheTests.TempBlobCacheFactory(Path.Combine(root, "cache"))))
            {
                var settings = new UserSettingsModel(cache);
                var services = OptionsServices(settings, gitConfig.Object);
                // The wizard needs this service on top of those the options screen takes.
                services[typeof(IPotentialGitRepoPath)] = new PotentialGitRepoPath();
                // The Fake returns the answer object as is, so it must already be a PathString,
                // the getter's return type.
                var system = new OperatingSystemFacade(Answering<IEnvironment>(("get_UserProfilePath", (PathString)profile)));
                var wizard = new WelcomeWizardViewModel(Context(services, system), new Fake<ILoginShell>().Object);

                // Shown as the shell shows a modal screen.
                wizard.Parent = new Fake<IShellViewModel>().Object;
                ((Caliburn.Micro.IActivate)wizard).Activate();
                Assert.True(SpinWait.SpinUntil(() => !wizard.IsLoading, TimeSpan.FromSeconds(10)));
                // Offered names are sorted because the search order is not asserted.
                Assert.Equal(new[] { "broken", "chosen", "unchosen" }, wizard.LocalRepos.AllChildren.Select(x => x.Name).OrderBy(x => x));
                Assert.True(wizard.HasFoundRepos);
                wizard.LocalRepos.AllChildren.Single(x => x.Name == "unchosen").IsSelected = false;

                wizard.GitName = "Mona";
                wizard.UpdateGitConfig();
                Assert.Empty(saved);
                wizard.GitEmail = "mona@example.com";
                wizard.UpdateGitConfig();
                Assert.Equal(new[] { "Mona", "mona@example.com" }, saved);

                // Done publishes only the still-selected repositories, deactivates the wizard and
                // records that it has run.
                wizard.Done();
                Assert.Equal(new[] { Path.Combine(profile, "chosen") }, announced);
                Assert.False(wizard.IsActive);
                Assert.True(settings.HasRunWelcomeWizard);
            }
        }

        // What an options screen (and the welcome wizard, which is one) takes from the app context:
        // a signed-in account with two e-mail addresses, and one shell.
        Dictionary<Type, object> OptionsServices(IUserSettingsModel settings, IGitConfig gitConfig)
        {
            // Without these answers the Fake would return null for both. Never gives an
            // authentication stream that produces no result.
            var login = new Fake<ILoginControlViewModel>();
            login.Answers["get_CancelCommand"] = _ => ReactiveCommand.Create();
            login.Answers["get_AuthenticationResults"] = _ => Observable.Never<AuthenticationResult>();
            // Of the two addresses only the second is Primary; that is the one the options show as
            // the git email.
            var emails = new[] { new Octokit.EmailAddress { Email = "other@example.com" }, new Octokit.EmailAddress { Email = "mona@example.com", Primary = true } };
            var api = Answering<GitHub.Api.IApiClient>(("GetEmails", Observable.Return<IReadOnlyList<Octokit.EmailAddress>>(emails)));
            // The same signed-in host serves as both the public and the enterprise host.
            var host = Answering<IRepositoryHost>(("get_IsLoggedIn", true), ("get_ApiClient", api));
            var shells = new[] { Answering<GitHub.Shells.IShellMetadata>(("get_Name", "PowerShell")) };
            return new Dictionary<Type, object>
            {
                { typeof(ILoginControlViewModel), login.Object },
                { typeof(IGitConfig), gitConfig },
                { typeof(IRepositoryHosts), Answering<IRepositoryHosts>(("get_GitHubHost", host), ("get_EnterpriseHost", host), ("get_IsLoggedInToAnyHost", true)) },
                { typeof(IGitShellLauncher), Answering<IGitShellLauncher>(("GetShellsMetadata", shells)) },
                { typeof(IWindows), new Fake<IWindows>().Object },
                { typeof(IUserSettingsModel), settings },
            };
        }

        /// <summary>
        /// The operating system defaults to the class's real facade unless a test passes its own,
        /// as the wizard test does.
        /// </summary>
        IAppContext Context(Dictionary<Type, object> services, IOperatingSystem system = null)
        {
            var app = new Fake<IAppContext>();
            app.Answers["get_OperatingSystem"] = _ => system ?? os;
            // Dictionary lookup throws KeyNotFoundException, so a request for a service not
            // registered in the dictionary fails the test.
            app.Answers["GetService"] = args => services[(Type)args[0]];
            return app.Object;
        }

        static T Answering<T>(params (string, object)[] answers) where T : class
        {
            var fake = new Fake<T>();
            foreach (var answer in answers)
                fake.Answers[answer.Item1] = _ => answer.Item2;
            return fake.Object;
        }

        // Implements an interface: each call is recorded with its arguments and answered from
        // Answers by member name (a default value otherwise).
        class Fake<T> : RealProxy where T : class
        {
            /// <summary>
            /// One entry per call in call order: the member name (getters as "get_" names) and the
            /// argument array.
            /// </summary>
            public readonly List<Tuple<string, object[]>> Calls = new List<Tuple<string, object[]>>();
            /// <summary>
            /// Keyed by member name only, so every overload of a method shares one answer.
            /// </summary>
            public readonly Dictionary<string, Func<object[], object>> Answers = new Dictionary<string, Func<object[], object>>();

            /// <summary>
            /// RealProxy gets the type to imitate; T is used as an interface throughout these
            /// tests.
            /// </summary>
            public Fake() : base(typeof(T))
            {
            }

            public T Object
            {
                // Each read returns the transparent proxy whose calls arrive at Invoke.
                get { return (T)GetTransparentProxy(); }
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                // Calls are recorded before answering, so they are recorded even when an answer
                // throws.
                Calls.Add(Tuple.Create(call.MethodName, call.Args));
                Func<object[], object> answer;
                var result = Answers.TryGetValue(call.MethodName, out answer) ? answer(call.Args) : null;
                var returnType = ((MethodInfo)call.MethodBase).ReturnType;
                // A null cannot be returned for a value type, so that type's default is created
                // instead, false for bool for example. void is excluded because it has no
                // instance.
                if (result == null && returnType.IsValueType && returnType != typeof(void))
                    result = Activator.CreateInstance(returnType);
                // No out arguments are returned (null, count 0); the call context is passed back
                // from the call.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
