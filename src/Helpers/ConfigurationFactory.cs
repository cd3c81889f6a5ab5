/*
 * Builds the git configuration used outside any repository. Its System level points at the
 * portable git's gitconfig only when that git's etc directory exists on disk.
 */
using System.ComponentModel.Composition;
using System.IO;
using GitHub.IO;
using GitHub.PortableGit.Helpers;
using LibGit2Sharp;

namespace GitHub.Helpers
{
    [Export(typeof(IConfigurationFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ConfigurationFactory : IConfigurationFactory
    {
        readonly IPortableGitManager portableGitManager;
        readonly IOperatingSystem operatingSystem;

        [ImportingConstructor]
        public ConfigurationFactory(IPortableGitManager portableGitManager, IOperatingSystem operatingSystem)
        {
            this.portableGitManager = portableGitManager;
            this.operatingSystem = operatingSystem;
        }

        public Configuration CreateGlobalConfiguration()
        {
            // The System level is the portable git's etc/gitconfig when the program runs that git,
            // otherwise the one libgit2 finds.
            var etc = portableGitManager.EtcDirectoryPath;
            // The null check runs first, so a null path never reaches DirectoryExists. Only the
            // directory is checked, not the gitconfig file inside it.
            var systemConfig = etc != null && operatingSystem.DirectoryExists(etc) ? Path.Combine(etc, "gitconfig") : null;
            // The nulls leave the repository, Global and XDG locations to the defaults of
            // Configuration.BuildFrom.
            return Configuration.BuildFrom(null, null, null, systemConfig);
        }
    }
}
