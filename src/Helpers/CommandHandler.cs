/*
 * Carries out the actions that command-line options request, on one shared instance. Some methods
 * only record a result in RepoUrlToClone, RepositoryToOpen or CurrentDirectory for the caller to
 * read after parsing; SetCurrentDirectory has to run before SelectRepositoryByPath for relative
 * paths to resolve against it. The other methods do a one-shot task and then end the process
 * through the environment's Exit: credential helper output, SSH agent start, shell launch, cache
 * and credential deletion, settings, shortcuts, URL protocol and help. The recording methods log
 * their failures and swallow them instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.Serialization;
using GitHub.Extensions;
using GitHub.IO;
using GitHub.Models;
using GitHub.Native;
using GitHub.Primitives;
using Mono.Options;
using GitHub.Services;
using GitHub.Threading;
using GitHub.UI;

namespace GitHub.Helpers
{
    /// <summary>
    /// With the shared creation policy every importer gets this same instance, so properties
    /// recorded while options are parsed can be read by whoever holds it afterwards.
    /// </summary>
    [Export(typeof(ICommandHandler)), PartCreationPolicy(CreationPolicy.Shared)]
    public class CommandHandler : ICommandHandler
    {
        readonly ICommandHandlerContext commandHandlerContext;
        readonly IConsole console;
        readonly ISharedCache sharedCache;
        readonly IAppSemaphoreFactory semaphoreFactory;

        [ImportingConstructor]
        public CommandHandler(
            ICommandHandlerContext commandHandlerContext,
            ISharedCache sharedCache,
            IAppSemaphoreFactory semaphoreFactory,
            IConsole console)
        {
            Ensure.ArgumentNotNull(commandHandlerContext, nameof(commandHandlerContext));
            Ensure.ArgumentNotNull(sharedCache, nameof(sharedCache));
            Ensure.ArgumentNotNull(semaphoreFactory, nameof(semaphoreFactory));
            Ensure.ArgumentNotNull(console, nameof(console));

            this.commandHandlerContext = commandHandlerContext;
            this.sharedCache = sharedCache;
            this.semaphoreFactory = semaphoreFactory;
            this.console = console;
        }

        /// <summary>
        /// Every Exit call below goes through this wrapper from the context's operating system, not
        /// through System.Environment.
        /// </summary>
        protected IEnvironment Environment
        {
            get
            {
                return commandHandlerContext.OperatingSystem.Environment;
            }
        }

        /// <summary>
        /// Resolves a path argument to an absolute path and records it as RepositoryToOpen only
        /// when it is a git repository; otherwise it sets the property to null. A null or blank
        /// argument returns without touching the property.
        /// </summary>
        public void SelectRepositoryByPath(string path)
        {
            if (String.IsNullOrWhiteSpace(path))
            {
                return;
            }

            try
            {
                // A relative path resolves against CurrentDirectory when SetCurrentDirectory has
                // set it, and otherwise against the process's current directory; e.g. "repo" with
                // working directory C:\work becomes C:\work\repo through Path.Combine and
                // Path.GetFullPath.
                var workingDir = CurrentDirectory ?? commandHandlerContext.OperatingSystem.Environment.CurrentDirectory;
                var strippedPath = path.RemoveSurroundingQuotes().NormalizePath();
                var fullPath = Path.IsPathRooted(strippedPath)
                    ? strippedPath
                    : Path.GetFullPath(Path.Combine(workingDir, strippedPath));

                var repositoryToOpen = fullPath;
                var isRepositoryPath = IsRepositoryPath(fullPath);
                log.Info(CultureInfo.InvariantCulture, "Repository Path to open: '{0}', Is Repository: {1}", repositoryToOpen, isRepositoryPath);

                // A path that is not a repository overwrites any earlier value with null.
                RepositoryToOpen = isRepositoryPath ? repositoryToOpen : null;
            }
            catch (Exception ex)
            {
                // An error such as invalid path characters from Path.GetFullPath is logged here,
                // and RepositoryToOpen keeps its previous value.
                log.Warn(String.Format(CultureInfo.InvariantCulture, "Exception occurred while opening path '{0}'", path), ex);
            }
        }

        public void SetCurrentDirectory(string path)
        {
            try
            {
                log.Info(CultureInfo.InvariantCulture, "Request to set CurrentDirectory to '{0}'", path);
                // A directory that does not exist only produces the log line above, and
                // CurrentDirectory keeps its previous value.
                if (commandHandlerContext.OperatingSystem.DirectoryExists(path))
                {
                    log.Info(CultureInfo.InvariantCulture, "Path exists. Setting CurrentDirectory to '{0}'", path);
                    CurrentDirectory = path;
                }
            }
            catch (Exception ex)
            {
                log.Warn(String.Format(CultureInfo.InvariantCulture, "Exception occurred while setting working directory to path '{0}'", path), ex);
            }
        }


        public UriString RepoUrlToClone { get; private set; }
        public string RepositoryToOpen { get; private set; }
        public string CurrentDirectory { get; private set; }


        /// <summary>
        /// Reads every line of standard input as UTF-8, passes the lines with the login cache to
        /// the credential helper for the given command, and writes the helper's output to standard
        /// output. A null result ends the process with code -1.
        /// </summary>
        public void HandleHttpsCreds(string command)
        {
            var args = new List<string>();
            using (var inputStream = console.OpenStandardInput())
            using (var input = new StreamReader(inputStream, System.Text.Encoding.UTF8))
                args.AddRange(input.ReadLines());

            var credHelper = new CredentialHelper(commandHandlerContext.LoginCache, args);
            var helperOutput = credHelper.Run(command);
            // The user and secure caches are disposed before either exit path is taken.
            sharedCache.UserAccount.Dispose();
            sharedCache.Secure.Dispose();
            if (helperOutput == null)
            {
                Environment.Exit(-1);
            }
            else
            {
                // Attaches to the parent process's console (-1 is the Win32 parent-process value)
                // before writing, so the output reaches the caller's console.
                UnsafeNativeMethods.AttachConsole(-1);
                using (var outputStream = console.OpenStandardOutput())
                {
                    var output = System.Text.Encoding.UTF8.GetBytes(helperOutput);
                    outputStream.Write(output, 0, output.Length);
                }
            }
            Environment.Exit(0);
        }

        public void SetUpSshKeys(bool exit = true)
        {
            // With exit false the agent is started without waiting for it; with exit true the
            // process waits for it to finish before ending.
            var sshAgentSetup = commandHandlerContext.GitHubSshManager.InitializeAndStartSshAgent(commandHandlerContext.RepositoryHosts.GitHubHost.ApiClient);
            if (!exit)
            {
                sshAgentSetup.Subscribe();
                return;
            }
            // LastOrDefaultAsync followed by Wait blocks until the setup observable completes, so
            // the exit does not cut the agent start short.
            sshAgentSetup.LastOrDefaultAsync().Wait();
            Environment.Exit(0);
        }

        public void OpenShell(string workingDirectory)
        {
            // Starts the SSH agent without blocking and without exiting, so the shell launch below
            // still runs.
            SetUpSshKeys(false);
            // A null, empty, missing or malformed directory reaches the launcher as null.
            workingDirectory = IsValidDirectory(workingDirectory) ? workingDirectory : null;
            commandHandlerContext.GitShellLauncher.StartDefaultShellFromCommandLine(workingDirectory);
            Environment.Exit(0);
        }

        public void ParseCloneUrl(string raw)
        {
            Ensure.ArgumentNotNull(raw, nameof(raw));

            var parsedRepoString = (UriString)raw.RightAfter(openRepoPrefix);

            // A null here is handled as input that lacks the prefix.
            if (parsedRepoString == null)
            {
                log.Warn(CultureInfo.InvariantCulture, "The clone url does not start with the open repo prefix: '{0}'", raw);
                return;
            }

            // A valid uri but NOT a Http/Https address
            if (parsedRepoString.IsValidUri && !parsedRepoString.IsHypertextTransferProtocol)
            {
                log.Warn(CultureInfo.InvariantCulture, "The Clone address is a valid Uri but not HTTP/HTTPS: '{0}'", parsedRepoString);
                return;
            }

            // not a valid uri and not a valid ssh repo address
            if (!parsedRepoString.IsValidUri && !parsedRepoString.IsValidSshAddress)
            {
                log.Warn(CultureInfo.InvariantCulture, "The Clone address is not a valid clone url or ssh address: '{0}'", parsedRepoString);
                return;
            }

            RepoUrlToClone = parsedRepoString;
        }

        public void ReinstallShortcuts()
        {
            commandHandlerContext.ShortcutManager.Reinstall();
            console.WriteLine("Successfully reinstalled the GitHub Desktop shortcuts.");
            Environment.Exit(0);
        }

        public void InstallUrlProtocol()
        {
            commandHandlerContext.UrlProtocolHandler.Install();
            Environment.Exit(0);
        }

        public void UninstallUrlProtocol()
        {
            commandHandlerContext.UrlProtocolHandler.Uninstall();
            Environment.Exit(0);
        }

        /// <summary>
        /// Refuses to run while another app instance holds the semaphore. Otherwise it invalidates
        /// and disposes the host caches and the three shared caches, prints success, flushes the
        /// log and exits with 0.
        /// </summary>
        public void DeleteCache()
        {
            // The semaphore only serves as a probe: it is disposed at the end of this block,
            // before any cache work starts. When AlreadyExists is true the process ends with code
            // 1.
            using (var semaphore = semaphoreFactory.Create())
            {
                if (semaphore.AlreadyExists)
                {
                    console.WriteError("Failed to delete the GitHub Desktop cache. Please close all instances of GitHub Desktop before deleting the cache.");
                    Environment.Exit(1);
                    return;
                }
            }

            commandHandlerContext.RepositoryHosts.GitHubHost.Cache.InvalidateAll().Wait();
            commandHandlerContext.RepositoryHosts.GitHubHost.Cache.Dispose();

            // The enterprise cache is cleared only while that host is logged in.
            if (commandHandlerContext.RepositoryHosts.EnterpriseHost.IsLoggedIn)
            {
                commandHandlerContext.RepositoryHosts.EnterpriseHost.Cache.InvalidateAll().Wait();
                commandHandlerContext.RepositoryHosts.EnterpriseHost.Cache.Dispose();
            }

            // Merge runs the three invalidations together, and Wait blocks until the merged
            // sequence ends.
            Observable.Merge(
                sharedCache.LocalMachine.InvalidateAll(),
                sharedCache.UserAccount.InvalidateAll(),
                sharedCache.Secure.InvalidateAll())
                .Wait();

            console.WriteLine();
            console.WriteLine("Successfully deleted the GitHub Desktop cache.");
            console.WriteLine();

            sharedCache.Dispose();
            commandHandlerContext.AppLogManager.FlushLogBeforeExit();
            Environment.Exit(0);
        }

        /// <summary>
        /// Clears only the secure cache, then disposes it, flushes the log and exits with 0.
        /// </summary>
        public void DeleteCredentials()
        {
            sharedCache.Secure.InvalidateAll().Wait();

            console.WriteLine();
            console.WriteLine("Successfully deleted the GitHub Desktop credentials.");
            console.WriteLine();

            sharedCache.Secure.Dispose();
            commandHandlerContext.AppLogManager.FlushLogBeforeExit();
            Environment.Exit(0);
        }

        /// <summary>
        /// With no argument, prints each settings property that carries DataMemberAttribute as
        /// name=value. With "name=value", sets that property and saves the settings. The settings
        /// are refreshed first, so both paths start from the stored values, and the process exits
        /// with 0 either way.
        /// </summary>
        public void Config(string config)
        {
            var settings = commandHandlerContext.UserSettings;
            settings.Refresh().Wait();
            if (string.IsNullOrEmpty(config))
            {
                // Disables printing of unnecessary content on the stdout
                UnsafeNativeMethods.AttachConsole(-1);

                console.WriteLine();
                foreach (var prop in settings.GetType().GetProperties())
                {
                    var attrib = prop.GetCustomAttributes(false).OnlyOrDefault(x => x is DataMemberAttribute);
                    if (attrib != null)
                    {
                        var name = prop.Name;
                        var val = prop.GetValue(settings, null);
                        console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}={1}", name, val));
                    }
                }
                console.WriteLine();
            }
            else
            {
                // Exactly one '=' is needed: "a=b=c" splits into three parts and "a" into one, and
                // both get the usage message.
                var split = config.Split('=');
                if (split.Length != 2)
                {
                    console.WriteLine("Must specify an existing configuration parameter and value like this param=value");
                }
                else
                {
                    var param = split[0];
                    var val = split[1];
                    // The name has to match a property name exactly and case-sensitively; an
                    // unknown name is ignored without any message.
                    var prop = settings.GetType().GetProperties().OnlyOrDefault(x => x.Name == param);
                    if (prop != null)
                    {
                        // The converter for the property's type parses the text with invariant
                        // culture; e.g. "true" for a bool property becomes true.
                        var typeConverter = TypeDescriptor.GetConverter(prop.PropertyType);
                        prop.SetValue(settings, typeConverter.ConvertFromInvariantString(val), null);
                        settings.ForceSave().Wait();
                    }
                }
            }
            Environment.Exit(0);
        }

        public void ShowHelp(OptionSet options)
        {
            // Disables printing of unnecessary content on the stdout
            UnsafeNativeMethods.AttachConsole(-1);

            console.WriteLine();
            // Prints the usage text built from the option set's descriptions to the console's
            // writer.
            options.WriteOptionDescriptions(console.Out);
            console.WriteLine();

            Environment.Exit(0);
        }

        /// <summary>
        /// Returns false for a null or empty path and when the existence check throws
        /// ArgumentException; other exceptions propagate.
        /// </summary>
        bool IsValidDirectory(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return false;
            }

            try
            {
                return commandHandlerContext.OperatingSystem.DirectoryExists(path);
            }
            catch (ArgumentException) // intercepting invalid unicode exceptions
            {
                return false;
            }
        }

        /// <summary>
        /// Any exception thrown by the git repository check is treated as "not a repository".
        /// </summary>
        bool IsRepositoryPath(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return false;
            }

            try
            {
                return commandHandlerContext.OperatingSystem.IsGitRepo(path);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a chain that refreshes the settings, flips DeveloperPathsEnabled, prints the
        /// result, saves, and then exits with 0 when the chain ends, on error as well. Subscribe
        /// does not block, so the method returns before the exit happens.
        /// </summary>
        public void ToggleDeveloperToolsInPath()
        {
            commandHandlerContext.UserSettings
                .Refresh()
                .Do(_ =>
                {
                    commandHandlerContext.UserSettings.DeveloperPathsEnabled = !commandHandlerContext.UserSettings.DeveloperPathsEnabled;

                    string message = commandHandlerContext.UserSettings.DeveloperPathsEnabled
                        ? "Developer tools will be added to the PATH next time you launch the Git Shell after restarting Desktop."
                        : "Developer tools will NOT be added to the PATH next time you launch the Git Shell after restarting Desktop.";
                    console.WriteLine(message);
                })
                .SelectMany(_ => commandHandlerContext.UserSettings.ForceSave())
                .Finally(() => Environment.Exit(0))
                .Subscribe();
        }

        static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        static readonly string openRepoPrefix = string.Format(CultureInfo.InvariantCulture, "{0}://openRepo/", "github-windows");
    }
}
