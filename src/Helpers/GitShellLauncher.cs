/*
 * Starts a git shell in a repository directory and brings an already running one to the front
 * instead of opening a duplicate. The constructor turns the imported shell exports into a
 * name-keyed map of lazily created shells, a metadata list sorted by Order, and the name of the
 * fallback shell. StartDefaultShell and StartDefaultShellFromCommandLine each resolve a working
 * directory and then go through the same private StartShell chain, which tries an existing window,
 * then the user's default shell, then the fallback. A PID cache keyed by shell and directory is
 * the state shared across calls, and it lasts for the life of the one shared instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using GitHub.Extensions;
using GitHub.IO;
using GitHub.Models;
using GitHub.Shells;

namespace GitHub.Helpers
{
    [Export(typeof(IGitShellLauncher))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class GitShellLauncher : IGitShellLauncher
    {
        /// <summary>
        /// Shell name to shell; the extra Lazy wrapper means a shell is only created the first time
        /// StartShell(name, …) asks for it.
        /// </summary>
        readonly IDictionary<string, Lazy<IShell>> shells;
        readonly ICollection<IShellMetadata> shellsMetadata;
        /// <summary>
        /// Name of the first fallback shell in Order, or the empty string when no export is marked
        /// as fallback.
        /// </summary>
        readonly string fallbackShellKey;
        /// <summary>
        /// Maps a key built by GetShellCacheKey to the PID of the shell started for it. Entries
        /// whose process can no longer be found are removed in ShowExistingShell.
        /// </summary>
        readonly IDictionary<string, int> runningShells = new Dictionary<string, int>();
        readonly IOperatingSystem operatingSystem;
        readonly IProcessLocator processLocator;
        readonly IUserSettingsModel settings;
        readonly IUsageTracker usageTracker;

        [ImportingConstructor]
        public GitShellLauncher(
            [ImportMany] IEnumerable<Lazy<IShell, IShellMetadata>> shellExports,
            IOperatingSystem operatingSystem,
            IProcessLocator processLocator,
            IUserSettingsModel settings,
            IUsageTracker usageTracker)
        {
            Ensure.ArgumentNotNull(shellExports, "shellExports");
            Ensure.ArgumentNotNull(operatingSystem, "operatingSystem");
            Ensure.ArgumentNotNull(processLocator, "processLocator");
            Ensure.ArgumentNotNull(settings, "settings");
            Ensure.ArgumentNotNull(usageTracker, "usageTracker");

            this.operatingSystem = operatingSystem;
            this.processLocator = processLocator;
            this.settings = settings;
            this.usageTracker = usageTracker;

            // Exports that share a Name collapse to one. The null check that follows must run
            // before ToDictionary, which cannot take a null key.
            var exports = shellExports.Distinct(e => e.Metadata.Name).ToArray();
            if (exports.Any(e => e.Metadata.Name == null))
            {
                throw new ArgumentException("An export for 'IShell' has a null 'Name' property in 'IShellMetadata'.");
            }

            shells = exports.ToDictionary(e => e.Metadata.Name, e => new Lazy<IShell>(() => e.Value));
            shellsMetadata = exports.Select(e => e.Metadata).OrderBy(m => m.Order).ToList();
            var fallback = shellsMetadata.FirstOrDefault(s => s.IsFallBack);
            fallbackShellKey = fallback != null ? fallback.Name : string.Empty;
        }

        /// <summary>
        /// Runs the existing shell instance if already running, otherwise creates
        /// a new instance, stores the PID and runs it.
        /// </summary>
        public IProcess StartDefaultShell(string workingDirectory)
        {
            string repositoryDir;
            try
            {
                // Only a blank working directory falls back to the configured base directory. A
                // non-blank path that does not exist is reported rather than replaced.
                repositoryDir = !string.IsNullOrWhiteSpace(workingDirectory) ? workingDirectory : settings.BaseRepositoryDirectory;

                if (repositoryDir == null || !operatingSystem.DirectoryExists(repositoryDir))
                {
                    // Comparing with the caller's argument tells which path was bad. If the
                    // caller's path was used, the error is InvalidRepositoryDirectory; if the
                    // settings path was used, it is DefaultClonePathInvalid.
                    var error = (repositoryDir == workingDirectory) ?
                        ErrorType.InvalidRepositoryDirectory :
                        ErrorType.DefaultClonePathInvalid;

                    StandardUserErrors.ShowUserErrorMessage(error, repositoryDir ?? "(null)");
                    return null;
                }

                workingDirectory = repositoryDir;
            }
            catch (Exception e)
            {
                // Critical exceptions propagate. Any other failure while resolving the path is
                // shown to the user and gives null.
                if (e.IsCriticalException())
                {
                    throw;
                }

                StandardUserErrors.ShowUserErrorMessage(e, ErrorType.DefaultClonePathInvalid, settings.GetBaseRepositoryPath() ?? "(null)");
                return null;
            }

            IProcess proc = null;
            try
            {
                // Increment the open in shell launch tracker
                usageTracker.IncrementOpenInShellCount();
                // Every failure, whether null or an exception, ends in a ShellFailed message and a
                // null return. The open-in-shell count has already been incremented by then.
                proc = StartShell(workingDirectory);
                if (proc == null)
                {
                    StandardUserErrors.ShowUserErrorMessage(ErrorType.ShellFailed);
                    return null;
                }
            }
            catch (Exception e)
            {
                StandardUserErrors.ShowUserErrorMessage(e, ErrorType.ShellFailed);
                return null;
            }

            return proc;
        }

        /// <summary>
        /// Unlike StartDefaultShell, shows no error dialogs. An unusable directory becomes null, so
        /// the shell starts without one, and any exception from starting gives null.
        /// </summary>
        public IProcess StartDefaultShellFromCommandLine(string workingDirectory)
        {
            try
            {
                // Only null is replaced by the base repository path; an empty string is passed on
                // to the existence check.
                workingDirectory = workingDirectory ?? settings.GetBaseRepositoryPath();
                if (workingDirectory == null || !operatingSystem.DirectoryExists(workingDirectory))
                {
                    workingDirectory = null;
                }
            }
            catch
            {
                workingDirectory = null;
            }

            try
            {
                var proc = StartShell(workingDirectory);
                return proc;
            }
            catch
            {
                return null;
            }
        }

        IProcess StartShell(string workingDirectory)
        {
            // The key reflects the default shell setting even when the fallback shell ends up
            // starting. So a fallback process is cached, and later reused, under the default
            // shell's key.
            var shellCacheKey = GetShellCacheKey(workingDirectory);
            var process = ShowExistingShell(shellCacheKey) ??
                          StartShell(settings.DefaultGitShell, workingDirectory) ??
                          StartShell(fallbackShellKey, workingDirectory);
            if (process != null)
            {
                // Also runs when an existing window was reused, so the launch count grows on every
                // successful call.
                runningShells[shellCacheKey] = process.Id;
                usageTracker.IncrementShellLaunchCount();
            }
            return process;
        }

        public ICollection<IShellMetadata> GetShellsMetadata()
        {
            return shellsMetadata;
        }

        string GetShellCacheKey(string workingDirectory)
        {
            // For example, default shell "PowerShell" and directory C:\repo give
            // "PowerShell|C:\repo". When the setting is "Custom", the custom shell value replaces
            // the name, so different custom shells get separate entries.
            return string.Format(CultureInfo.InvariantCulture, "{0}|{1}",
                settings.DefaultGitShell == "Custom" ? settings.CustomShell : settings.DefaultGitShell, /* shell name or exe path */
                workingDirectory /* working directory */);
        }

        IProcess ShowExistingShell(string shellCacheKey)
        {
            int pid;
            if (runningShells.TryGetValue(shellCacheKey, out pid))
            {
                try
                {
                    var runningShell = processLocator.GetProcessById(pid);
                    // ProcessLocator.NullProcess is the lookup's not-found result. An exited
                    // process can also surface as an ArgumentException, and both cases fall
                    // through to removing the stale entry.
                    if (runningShell != ProcessLocator.NullProcess)
                    {
                        runningShell.Show();
                        return runningShell;
                    }
                }
                catch (ArgumentException)
                {
                    // ignore, process has exited
                }

                // if we get here, process has exited or we can't access it for whatever reason
                runningShells.Remove(shellCacheKey);
            }

            return null;
        }

        IProcess StartShell(string name, string workingDirectory)
        {
            // The null test is needed because a Dictionary throws on a null key. An unknown or
            // unset name yields null so StartShell can try the next option.
            if (name == null || !shells.ContainsKey(name))
            {
                return null;
            }

            return shells[name].Value.Start(workingDirectory);
        }
    }
}
