/*
 * Writes the PowerShell setup script shell.ps1 into the local GitHub application data directory
 * from an embedded template. The placeholders are filled with the posh-git and portable git
 * package names, the git-lfs directory, the application directory and the developer tool paths.
 * The file is rewritten only when the rendered text differs from what is already on disk. Any
 * failure while rendering or writing is logged instead of thrown.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Text;
using GitHub.Extensions;
using GitHub.PortableGit.Helpers;
using GitHub.PortableGit;
using GitHub.IO;
using NLog;

namespace GitHub.Helpers
{
    [Export(typeof(IGitHubShellSetupHelper))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class GitHubShellSetupHelper : IGitHubShellSetupHelper
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly IPortableGitManager portableGitPackageManager;
        readonly IPoshGitPackageManager poshGitPackageManager;
        readonly IGitLfsManager gitLfsManager;
        readonly IOperatingSystem operatingSystem;
        readonly IAppEmbeddedResources embeddedResources;
        readonly IProgram program;
        readonly IDeveloperEnvironment developerEnvironment;

        [ImportingConstructor]
        public GitHubShellSetupHelper(
            IPortableGitManager portableGitPackageManager,
            IPoshGitPackageManager poshGitPackageManager,
            IGitLfsManager gitLfsManager,
            IOperatingSystem operatingSystem,
            IAppEmbeddedResources embeddedResources,
            IProgram program,
            IDeveloperEnvironment developerEnvironment)
        {
            Ensure.ArgumentNotNull(portableGitPackageManager, nameof(portableGitPackageManager));
            Ensure.ArgumentNotNull(poshGitPackageManager, nameof(poshGitPackageManager));
            Ensure.ArgumentNotNull(gitLfsManager, nameof(gitLfsManager));
            Ensure.ArgumentNotNull(operatingSystem, nameof(operatingSystem));
            Ensure.ArgumentNotNull(embeddedResources, nameof(embeddedResources));
            Ensure.ArgumentNotNull(developerEnvironment, nameof(developerEnvironment));

            this.portableGitPackageManager = portableGitPackageManager;
            this.poshGitPackageManager = poshGitPackageManager;
            this.gitLfsManager = gitLfsManager;
            this.operatingSystem = operatingSystem;
            this.embeddedResources = embeddedResources;
            this.program = program;
            this.developerEnvironment = developerEnvironment;
        }


        public void WriteScriptIfNeeded()
        {
            var file = operatingSystem.GetFile(RootPackageDirectory.Combine("shell.ps1"));

            // The developer tool paths are combined with ';' as the separator before being placed
            // into the template.
            var developerPaths = ";".JoinForAppending(developerEnvironment.GetPaths());

            try
            {
                var content = embeddedResources.GitHubShell.GetResourceAsString()
                    .Replace("{{posh_git_path}}", poshGitPackageManager.GetPackageNameWithVersion())
                    .Replace("{{pgit_path}}", portableGitPackageManager.GetPackageNameWithVersion())
                    .Replace("{{gitlfs_path}}", gitLfsManager.GetGitLfsDestinationDirectory())
                    .Replace("{{app_path}}", GetApplicationDirectory())
                    .Replace("{{developer_paths}}", developerPaths);

                // The comparison ignores case, so a script that differs only in letter case is not
                // rewritten. An existing file that cannot be read yields null, which never matches
                // and so forces a rewrite.
                if (file.Exists && string.Equals(ReadExistingScript(file), content, StringComparison.OrdinalIgnoreCase))
                {
                    // The existing content and the content we're about to write are the same, so do nothing.
                    return;
                }

                file.WriteAllText(content);

                log.Info("Wrote GitHubShell setup script here '{0}'", file);
            }
            catch (Exception ex)
            {
                log.Error(String.Format(CultureInfo.InvariantCulture, "Failed to write {0}", file), ex);
            }
        }

        /// <summary>
        /// Returns a PowerShell expression for the application directory. When the directory lies
        /// under LocalAppData, the result is a Resolve-Path on $env:LocalAppData plus the rest of
        /// the path; e.g. C:\L\App\app with LocalAppData C:\L gives Resolve-Path
        /// "$env:LocalAppData\App\app". Any other directory is returned as its literal path in
        /// double quotes.
        /// </summary>
        string GetApplicationDirectory()
        {
            var directory = program.ExecutingAssemblyDirectory;

            var localAppData = (string)operatingSystem.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            if (directory.StartsWith(localAppData, StringComparison.OrdinalIgnoreCase))
            {
                return string.Format(CultureInfo.InvariantCulture,
                    "Resolve-Path \"$env:LocalAppData{0}\"",
                    directory.Remove(0, localAppData.Length));
            }

            return "\"" + directory + "\"";
        }

        /// <summary>
        /// A read error is logged at debug level and the method returns null.
        /// </summary>
        static string ReadExistingScript(IFile file)
        {
            string content = null;

            try
            {
                content = file.ReadAllText(Encoding.UTF8);
            }
            catch (Exception ex)
            {
                log.Debug(String.Format(CultureInfo.InvariantCulture, "Failed to read {0}. (expected)", file), ex);
            }

            return content;
        }

        PathString RootPackageDirectory
        {
            get { return operatingSystem.Environment.LocalGitHubApplicationDataPath; }
        }
    }
}
