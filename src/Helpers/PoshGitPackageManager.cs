/*
 * Specializes the portable package manager for the posh-git archive by naming its archive, package
 * name, expected version and install.ps1 marker file, and prepares a child process's environment
 * so the process can find the extracted files.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Reactive.Linq;
using GitHub.IO;
using GitHub.Services;

namespace GitHub.Helpers
{
    [Export(typeof(IPoshGitPackageManager))]
    [Export(typeof(ICleanupService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PoshGitPackageManager : PortablePackageManager, IPoshGitPackageManager
    {
        [ImportingConstructor]
        public PoshGitPackageManager(IOperatingSystem operatingSystem, IProgram program, IZipArchive zipArchive)
          : base(operatingSystem, program, zipArchive)
        {
        }

        public string SetupPoshGitEnvironmentAndReturnDestinationDirectory(ProcessStartInfo processStartInfo)
        {
            // We actually want this to be synchronous because the process environment must get setup before we return, otherwise
            // it races with the start of the child process and we might miss setting it completely
            ExtractPoshGit().Wait();

            // Both variables use the same destination directory: posh_git points at
            // profile.example.ps1 inside it and github_posh_git at the directory itself, which is
            // also returned because a C# assignment yields the assigned value.
            processStartInfo.EnvironmentVariables["posh_git"] = Path.Combine(GetPackageDestinationDirectory(false, true), "profile.example.ps1");
            return processStartInfo.EnvironmentVariables["github_posh_git"] = GetPackageDestinationDirectory(false, true);
        }

        public IObservable<ProgressResult> ExtractPoshGit()
        {
            return ExtractPackageIfNeeded("posh-git.7z");
        }

        protected override string GetPathToCanary(string rootDir)
        {
            // Path.Combine rejects null, so a null rootDir is replaced by a fixed placeholder
            // directory name and a path is still returned.
            return Path.Combine(rootDir ?? "___NOTHERE___LOL", "install.ps1");
        }

        protected override string GetPackageName()
        {
            return "PoshGit";
        }

        protected override string GetExpectedVersion()
        {
            return "a2be688889e1b24632e83adccd9b2a44b91d655b";
        }

        /// <summary>
        /// Explicit interface members forward to the inherited base methods so callers holding
        /// IPoshGitPackageManager can reach them.
        /// </summary>
        string IPoshGitPackageManager.GetPackageDestinationDirectory(bool flattenDirectoryName, bool placeAtRootOfApplicationDataDirectory)
        {
            return base.GetPackageDestinationDirectory(flattenDirectoryName, placeAtRootOfApplicationDataDirectory);
        }

        string IPoshGitPackageManager.GetPackageNameWithVersion()
        {
            return base.GetPackageNameWithVersion();
        }
    }
}
