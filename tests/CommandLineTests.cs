/*
 * Runs the program's command-line path in-process and checks what each option does. Run builds a
 * FakeEnvironment with the arguments, a FakeConsole with the given stdin, a FakeCommunicator and a
 * SharedCache in the test folder, then drives them through CommandLineHandler into a
 * CommandHandler. It collects the exit code, the printed text, the stdout answer and the forwarded
 * message. A test sets the services field before Run to choose which extra objects CreateContext
 * hands the handler. Store and KeyCounts seed and count cache keys around a run, and
 * StoredSettings reads the settings a run saved. Tests that touch the registry, ssh-agent or
 * environment variables restore them in finally blocks.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Text;
using Akavache;
using GitHub.Cache;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.Models;
using GitHub.PortableGit.Helpers;
using GitHub.Shells;
using GitHub.Threading;
using ReactiveUI;
using Xunit;

namespace GitHub.Tests
{
    // Command-line jobs: the arguments go through CommandLineHandler and the options to the
    // CommandHandler, which opens a repository by path, takes a clone link, prints the help, shows and
    // sets the config, and answers git as its credential helper over stdin and stdout.
    public class CommandLineTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "commandline-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A unique semaphore name, so only the semaphore this test holds can make --delete-cache
        /// refuse.
        /// </summary>
        readonly string semaphoreName = "commandline-" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Empty by default, so apart from the OS facade, login cache and settings, every service
        /// is null unless a test fills this in before Run.
        /// </summary>
        object[] services = new object[0];

        public CommandLineTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void APathOpensTheRepositoryThereResolvedAgainstTheGivenDirectory()
        {
            var repository = Path.Combine(root, "work", "repo");
            LibGit2Sharp.Repository.Init(repository);

            // --cd gives the directory that the relative argument "repo" is resolved against.
            var run = Run(null, "--cd=" + Path.Combine(root, "work"), "repo");

            Assert.Equal(repository, run.Handler.RepositoryToOpen);
            // The communicator records the message that would go to a running instance:
            // "RepositoryToOpen:" followed by the path.
            Assert.Equal("RepositoryToOpen:" + repository, run.Forwarded);
            // With --p and no repository argument, nothing is chosen to open.
            Assert.Null(Run(null, "--p=" + root).Handler.RepositoryToOpen);
            // A restart after a crash or an update adds its own flags, which change nothing.
            Assert.Equal(repository, Run(null, "--justdied", "/restarted", "--cd=" + Path.Combine(root, "work"), "repo").Handler.RepositoryToOpen);
        }

        [Fact]
        public void ACloneLinkIsTakenWhenItIsAnHttpOrSshAddressGivenAlone()
        {
            // -u carries a URL-protocol link, and the part after openRepo/ becomes the clone
            // address.
            var run = Run(null, "-u=github-windows://openRepo/https://codehost.example/owner/repo");

            Assert.Equal("https://codehost.example/owner/repo", (string)run.Handler.RepoUrlToClone);
            Assert.Equal("RepositoryToClone:https://codehost.example/owner/repo", run.Forwarded);
            Assert.Equal("git@codehost.example:owner/repo.git", (string)Run(null, "-u=github-windows://openRepo/git@codehost.example:owner/repo.git").Handler.RepoUrlToClone);
            // A file: link is not taken, and neither is a link given together with --p; /restarted
            // does not stop a link from being taken.
            Assert.Null(Run(null, "-u=github-windows://openRepo/file:///srv/repo").Handler.RepoUrlToClone);
            Assert.Null(Run(null, "-u=github-windows://openRepo/https://codehost.example/owner/repo", "--p=" + root).Handler.RepoUrlToClone);
            Assert.Equal("https://codehost.example/owner/repo", (string)Run(null, "/restarted", "-u=github-windows://openRepo/https://codehost.example/owner/repo").Handler.RepoUrlToClone);
        }

        [Fact]
        public void HelpListsTheOptions()
        {
            var run = Run(null, "--help");

            Assert.Contains("--credentials=VALUE", run.Output);
            Assert.Contains("--open-shell[=VALUE]", run.Output);
            Assert.Equal(0, run.ExitCode);
        }

        [Fact]
        public void ConfigShowsTheSettingsAndSetsOne()
        {
            // Before anything is set, the shell setting is listed with an empty value, one setting
            // per line.
            Assert.Contains("DefaultGitShell=" + Environment.NewLine, Run(null, "--config").Output);

            Assert.Equal(0, Run(null, "--config=DefaultGitShell=Git Bash").ExitCode);

            var shown = Run(null, "--config");
            Assert.Contains("DefaultGitShell=Git Bash" + Environment.NewLine, shown.Output);
            // Settings never set keep their defaults, so usage data shows True.
            Assert.Contains("SendUsageData=True" + Environment.NewLine, shown.Output);
        }

        [Fact]
        public void AsCredentialHelperItStoresGetsAndErasesALogin()
        {
            // Git's credential protocol: key=value lines ending in \n, here only protocol and
            // host, as git sends them for get and erase.
            const string host = "protocol=https\nhost=codehost.example\n";

            var stored = Run(host + "username=mona\npassword=s3cret\n", "--credentials", "store");
            Assert.Equal(0, stored.ExitCode);
            // store writes nothing to stdout, but Answer is "" rather than null because standard
            // output was opened.
            Assert.Equal("", stored.Answer);

            var got = Run(host, "--credentials", "get");
            Assert.Equal(0, got.ExitCode);
            // get writes the username and password back in the same key=value form.
            Assert.Equal("username=mona\npassword=s3cret\n", got.Answer);

            Assert.Equal(0, Run(host, "--credentials", "erase").ExitCode);
            // After erase, get finds no login and exits with -1.
            Assert.Equal(-1, Run(host, "--credentials", "get").ExitCode);
        }

        [Fact]
        public void DeleteCacheIsRefusedWhileAnotherInstanceRunsAndOtherwiseEmptiesTheCaches()
        {
            var blobs = new CacheTests.TempBlobCacheFactory(root);
            // A host cache in the same temp folder, holding one key, which --delete-cache is
            // expected to empty as well.
            var hostCache = new HostCache(blobs, "codehost.example");
            hostCache.UserAccount.InsertObject("repos", 1).Wait();
            // The host list hands out that cache through its GitHub host.
            services = new object[] { new AppLogManager(), WorkspaceJobTests.Fake.Of<IRepositoryHosts>(
                ("get_GitHubHost", _ => WorkspaceJobTests.Fake.Of<IRepositoryHost>(("get_Cache", __ => hostCache))),
                ("get_EnterpriseHost", _ => WorkspaceJobTests.Fake.Of<IRepositoryHost>())) };
            Store(cache => cache.LocalMachine, cache => cache.UserAccount, cache => cache.Secure);

            // Holding the app semaphore under the test's name makes the handler see another
            // running instance.
            using (new AppSemaphoreFactory(semaphoreName).Create())
            {
                var refused = Run(null, "--delete-cache");
                Assert.Equal(1, refused.ExitCode);
                Assert.Contains("close all instances", refused.Output);
            }
            // The refused run left one key in each of the three shared caches.
            Assert.Equal(new[] { 1, 1, 1 }, KeyCounts(cache => cache.LocalMachine, cache => cache.UserAccount, cache => cache.Secure));

            Assert.Equal(0, Run(null, "--delete-cache").ExitCode);
            Assert.Equal(new[] { 0, 0, 0 }, KeyCounts(cache => cache.LocalMachine, cache => cache.UserAccount, cache => cache.Secure));
            // A freshly opened host cache shows that the deletion reached the file, not just the
            // cache object.
            using (var reopened = new HostCache(blobs, "codehost.example"))
                Assert.Empty(reopened.UserAccount.GetAllKeys().Wait());
        }

        [Fact]
        public void DeleteCredentialsEmptiesOnlyTheSecureCache()
        {
            services = new object[] { new AppLogManager() };
            Store(cache => cache.UserAccount, cache => cache.Secure);

            Assert.Equal(0, Run(null, "--delete-credentials").ExitCode);

            // Only the secure cache was emptied; the user-account key survives.
            Assert.Equal(new[] { 1, 0 }, KeyCounts(cache => cache.UserAccount, cache => cache.Secure));
        }

        [Fact]
        public void ToggleDeveloperToolsFlipsTheStoredSetting()
        {
            Assert.Equal(0, Run(null, "--toggle-developer-tools").ExitCode);
            // The first toggle stores false, so the setting started out on; the second toggle
            // turns it back on and prints that the paths will be added.
            Assert.False(StoredSettings().DeveloperPathsEnabled);

            Assert.Contains("will be added", Run(null, "--toggle-developer-tools").Output);
            Assert.True(StoredSettings().DeveloperPathsEnabled);
        }

        // Set up SSH keys, then open the Git Shell there: the key is made once, added to an agent
        // that this process starts and uploaded to the signed-in account once; the chosen shell starts in
        // the folder. The public service is the stand-in at GITHUB_HOST_URL.
        [Fact]
        public void SshKeyIsSetUpAndUploadedOnceThenTheGitShellOpensInTheFolder()
        {
            // The caller's agent variables are saved so the finally block can put them back.
            var agentVariables = new[] { "SSH_AUTH_SOCK", "SSH_AGENT_PID" }.ToDictionary(name => name, Environment.GetEnvironmentVariable);
            // Clearing SSH_AUTH_SOCK hides any agent already running in the environment.
            Environment.SetEnvironmentVariable("SSH_AUTH_SOCK", null);
            var shellScript = Path.Combine(root, "shell.sh");
            // The script writes its working directory to a .tmp file and renames it to .out, so
            // Eventually never reads a half-written file.
            File.WriteAllText(shellScript, "#!/bin/sh\npwd > \"$0.tmp\" && mv \"$0.tmp\" \"$0.out\"\n");
            // chmod makes the script executable so the launcher can start it.
            Process.Start("chmod", "+x " + shellScript).WaitForExit();
            var repository = Path.Combine(root, "repo");
            Directory.CreateDirectory(repository);

            // This supplies a server, a signed-in host list and a cache; the using statements
            // below dispose the server and the cache.
            var started = GitLayerTests.SignInToPublicService(root);
            var hosts = started.Hosts;
            using (started.Server)
            using (started.Cache)
            try
            {
                // FakeEnvironment's user profile is the test folder, so the key files are written
                // under root/.ssh.
                var os = new OperatingSystemFacade(new FakeEnvironment(new string[0], root));
                var portableGit = new PortableGitManager(os, new ProgramInfo(), new ZipFileArchive());
                var sshManager = new GitHubSshManager(new SshKeyHelper(os, portableGit), portableGit);
                // A MEF container composes the launcher and its shells; the settings pick the
                // Custom shell pointing at the script.
                var shells = new CompositionContainer(new TypeCatalog(typeof(GitShellLauncher), typeof(PowerShell), typeof(CustomShell), typeof(ProcessLocator)));
                shells.ComposeExportedValue<IOperatingSystem>(os);
                shells.ComposeExportedValue<IUserSettingsModel>(new UserSettingsModel(started.Cache) { DefaultGitShell = "Custom", CustomShell = shellScript });
                shells.ComposeExportedValue(WorkspaceJobTests.Fake.Of<IUsageTracker>());
                // The hosts, the SSH manager and the launcher become the services CreateContext
                // hands to the command handler.
                services = new object[] { hosts, sshManager, shells.GetExportedValue<IGitShellLauncher>() };

                // The set-up has ended when the command exits.
                Assert.Equal(0, Run(null, "--set-up-ssh").ExitCode);
                var publicKey = File.ReadAllText(Path.Combine(root, ".ssh", "github_rsa.pub")).Trim();
                Assert.Equal(publicKey, hosts.GitHubHost.ApiClient.GetSshKeys().Wait().Key);
                var agentKeys = Process.Start(new ProcessStartInfo("ssh-add", "-L") { UseShellExecute = false, RedirectStandardOutput = true }).StandardOutput.ReadToEnd();
                // ssh-add -L lists the agent's keys; the second space-separated field of the
                // public-key line, the key data, must be among them.
                Assert.Contains(publicKey.Split(' ')[1], agentKeys);

                Assert.Equal(0, Run(null, "--open-shell=" + repository).ExitCode);
                // The shell runs as a separate process, so its output file is polled until it
                // names the repository folder.
                Assert.Equal(repository, Eventually(() => File.ReadAllText(shellScript + ".out").Trim()));
                // Starting the agent again for the same account must not upload a second key.
                sshManager.InitializeAndStartSshAgent(hosts.GitHubHost.ApiClient).Wait();
                Assert.Single(hosts.GitHubHost.ApiClient.GetSshKeys().ToList().Wait());
            }
            finally
            {
                // The agent that the set-up started ends with its socket.
                if (Environment.GetEnvironmentVariable("SSH_AGENT_PID") != null)
                    Process.Start(new ProcessStartInfo("ssh-agent", "-k") { UseShellExecute = false, RedirectStandardOutput = true }).WaitForExit();
                // Restores each saved value; a null value removes the variable again.
                foreach (var variable in agentVariables)
                    Environment.SetEnvironmentVariable(variable.Key, variable.Value);
            }
        }

        // Install and uninstall the URL protocol, in the current user's registry (Mono keeps it
        // under the home folder): links of the scheme open this executable with the link as -u.
        [Fact]
        public void InstallRegistersTheUrlProtocolToOpenThisProgramAndUninstallRemovesIt()
        {
            // The installer writes through WindowsRegistry into the current user's Classes key.
            services = new object[] { new UrlProtocolInstaller(new WindowsRegistry()) };
            const string key = @"Software\Classes\github-windows";
            try
            {
                Assert.Equal(0, Run(null, "--install").ExitCode);
                using (var command = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(key + @"\shell\open\command"))
                    Assert.Equal("\"" + typeof(UrlProtocolInstaller).Assembly.Location + "\" -u=\"%1\"", command.GetValue(""));
                using (var scheme = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(key))
                    Assert.Equal("", scheme.GetValue("URL Protocol"));

                Assert.Equal(0, Run(null, "--uninstall").ExitCode);
                Assert.Null(Microsoft.Win32.Registry.CurrentUser.OpenSubKey(key));
            }
            finally
            {
                // Runs even when an assertion fails; false means no error is raised if the key is
                // already gone.
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
        }

        // Reinstall shortcuts: the program's ClickOnce shortcut to the activation address is
        // written to the program's folder and copied to the Start menu and the desktop.
        [Fact]
        public void ReinstallShortcutsWritesTheProgramsShortcutAndCopiesItToTheStartMenuAndDesktop()
        {
            // The fake environment maps the Programs and Desktop folders here, so they must exist
            // before the copy.
            Directory.CreateDirectory(Path.Combine(root, "Programs"));
            Directory.CreateDirectory(Path.Combine(root, "Desktop"));
            var os = new OperatingSystemFacade(new FakeEnvironment(new string[0], root));
            services = new object[] { new ShortcutManager(WorkspaceJobTests.Fake.Of<GitHub.ViewModels.IAppContext>(
                ("get_OperatingSystem", _ => os), ("get_ActivationUri", _ => new Uri("https://desktop.example/app/")))) };

            var run = Run(null, "--reinstall-shortcuts");

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Successfully reinstalled", run.Output);
            // The empty folder name is the program's own folder, the test root; the shortcut files
            // are read as UTF-16.
            foreach (var folder in new[] { "", "Programs", "Desktop" })
                Assert.StartsWith("https://desktop.example/app/#GitHub.application, Culture=neutral, PublicKeyToken=317444273a93ac29",
                    File.ReadAllText(Path.Combine(root, folder, "GitHub.appref-ms"), Encoding.Unicode));
        }

        // What the started job has brought about, once it has (tries for up to 30 seconds).
        static T Eventually<T>(Func<T> outcome)
        {
            // With 150 tries 200 ms apart, polling lasts about 30 seconds; the filter lets the
            // 151st failure propagate to the test.
            for (var tries = 0; ; tries++)
            {
                try
                {
                    return outcome();
                }
                catch (Exception) when (tries < 150)
                {
                    System.Threading.Thread.Sleep(200);
                }
            }
        }

        /// <summary>
        /// Reads what a run stored through a fresh SharedCache; the returned settings hold values
        /// already loaded, so they can be read after the cache is disposed.
        /// </summary>
        UserSettingsModel StoredSettings()
        {
            using (var sharedCache = new SharedCache(new CacheTests.TempBlobCacheFactory(root)))
            {
                var settings = new UserSettingsModel(sharedCache);
                settings.Refresh().Wait();
                return settings;
            }
        }

        /// <summary>
        /// Writes the key "key" with value 1 into each chosen cache of a fresh SharedCache.
        /// </summary>
        void Store(params Func<SharedCache, IBlobCache>[] caches)
        {
            using (var sharedCache = new SharedCache(new CacheTests.TempBlobCacheFactory(root)))
                foreach (var cache in caches)
                    cache(sharedCache).InsertObject("key", 1).Wait();
        }

        /// <summary>
        /// Counts the keys of each chosen cache, in argument order, through a fresh SharedCache.
        /// </summary>
        int[] KeyCounts(params Func<SharedCache, IBlobCache>[] caches)
        {
            using (var sharedCache = new SharedCache(new CacheTests.TempBlobCacheFactory(root)))
                return caches.Select(cache => cache(sharedCache).GetAllKeys().Wait().Count()).ToArray();
        }

        // One run of the program's start with these arguments (after the executable) and this standard
        // input; the caches live under the test's folder.
        Result Run(string input, params string[] args)
        {
            // The executable name comes first, matching what GetCommandLineArgs returns for the
            // real process.
            var environment = new FakeEnvironment(new[] { "GitHub.exe" }.Concat(args).ToArray(), root);
            var console = new FakeConsole(input);
            var communicator = new FakeCommunicator();
            // Each run gets its own SharedCache, disposed after Handle so later runs and checks
            // read its writes.
            var sharedCache = new SharedCache(new CacheTests.TempBlobCacheFactory(root));
            // The test's services come before the per-run ones, and CreateContext takes the first
            // instance of each type, so a service the test supplies wins.
            var context = CreateContext(services.Concat(new object[] { new OperatingSystemFacade(environment), new LoginCache(sharedCache), new UserSettingsModel(sharedCache) }).ToArray());
            var handler = new CommandHandler(context, sharedCache, new AppSemaphoreFactory(semaphoreName), console);

            // Each dependency is wrapped in Lazy, the form CommandLineHandler takes.
            new CommandLineHandler(new Lazy<ICommandHandler>(() => handler), new Lazy<IEnvironment>(() => environment),
                new Lazy<IMessageBus>(() => new MessageBus()), new Lazy<IAppInstanceCommunicator>(() => communicator)).Handle();
            sharedCache.Dispose();

            return new Result
            {
                Handler = handler,
                ExitCode = environment.ExitCode,
                Output = console.Out.ToString(),
                Answer = console.Answer,
                Forwarded = communicator.Message,
            };
        }

        // Every service the context hands out lazily: the given ones, null for the rest.
        static CommandHandlerContext CreateContext(params object[] services)
        {
            // Assumes a single constructor whose parameters are all Lazy<T>. For each one, T is
            // read, the first service assignable to T (or null) is found, and a compiled lambda
            // returning that constant is passed to a new Lazy<T>.
            var constructor = typeof(CommandHandlerContext).GetConstructors().Single();
            return (CommandHandlerContext)constructor.Invoke(constructor.GetParameters().Select(parameter =>
            {
                var type = parameter.ParameterType.GetGenericArguments()[0];
                var service = services.FirstOrDefault(type.IsInstanceOfType);
                return Activator.CreateInstance(parameter.ParameterType, Expression.Lambda(Expression.Constant(service, type)).Compile());
            }).ToArray());
        }

        class Result
        {
            public CommandHandler Handler;
            /// <summary>
            /// Null if the program never called Exit.
            /// </summary>
            public int? ExitCode;
            public string Output;
            public string Answer;
            public string Forwarded;
        }

        // The program's environment, except that exiting is only recorded (the first code counts).
        class FakeEnvironment : IEnvironment
        {
            readonly string[] args;
            readonly string root;

            public FakeEnvironment(string[] args, string root)
            {
                this.args = args;
                this.root = root;
            }

            public int? ExitCode { get; private set; }
            public string CurrentDirectory { get { return root; } }
            public System.OperatingSystem OSVersion { get { return Environment.OSVersion; } }
            public PathString LocalGitHubApplicationDataPath { get { return root; } }
            public PathString DesktopPath { get { return Path.Combine(root, "Desktop"); } }
            public PathString ProgramsPath { get { return Path.Combine(root, "Programs"); } }
            public PathString UserProfilePath { get { return root; } }

            public string[] GetCommandLineArgs()
            {
                return args;
            }

            /// <summary>
            /// Exit does not end the process, so Handle returns to Run normally.
            /// </summary>
            public void Exit(int exitCode)
            {
                if (ExitCode == null)
                    ExitCode = exitCode;
            }

            /// <summary>
            /// Every special folder maps to the test root.
            /// </summary>
            public PathString GetFolderPath(Environment.SpecialFolder folder)
            {
                return root;
            }

            public string GetEnvironmentVariable(string variable)
            {
                return Environment.GetEnvironmentVariable(variable);
            }
        }

        class FakeConsole : IConsole
        {
            readonly string input;
            readonly MemoryStream output = new MemoryStream();
            bool answered;

            public FakeConsole(string input)
            {
                // Null input becomes empty, so standard input reads as an empty stream.
                this.input = input ?? "";
            }

            public TextWriter Out { get; } = new StringWriter();

            public string Answer
            {
                // Null when standard output was never opened, which tells "no answer" apart from
                // an empty answer.
                get { return answered ? Encoding.UTF8.GetString(output.ToArray()) : null; }
            }

            public Stream OpenStandardInput()
            {
                return new MemoryStream(Encoding.UTF8.GetBytes(input));
            }

            public Stream OpenStandardOutput()
            {
                answered = true;
                return output;
            }

            public void WriteLine()
            {
                Out.WriteLine();
            }

            public void WriteLine(string value)
            {
                Out.WriteLine(value);
            }

            /// <summary>
            /// Errors go to the same writer as output, so messages such as the refusal show up in
            /// Output.
            /// </summary>
            public void WriteError(string value)
            {
                Out.WriteLine(value);
            }
        }

        // This process is the master: the request it would hand on is only recorded.
        class FakeCommunicator : IAppInstanceCommunicator
        {
            public string Message { get; private set; }

            public bool IsMasterInstance
            {
                get { return true; }
            }

            /// <summary>
            /// Records the message that would go to another instance and ignores the callback
            /// table.
            /// </summary>
            public bool SendMessageOrListenForMessagesIfMasterInstance(string message, System.Collections.Generic.Dictionary<string, Action<string>> messageCallbackTable)
            {
                Message = message;
                return false;
            }
        }
    }
}
