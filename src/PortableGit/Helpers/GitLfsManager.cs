/*
 * Finds the folder that holds git-lfs. It checks the git executable's folder first, then the first
 * git-lfs found on the PATH, and returns null when neither has one.
 */
using System.ComponentModel.Composition;
using System.IO;
using GitHub.IO;

namespace GitHub.PortableGit.Helpers
{
    /// <summary>
    /// git-lfs is found next to the git that the program runs, or else on the PATH.
    /// </summary>
    [Export(typeof(IGitLfsManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class GitLfsManager : IGitLfsManager
    {
        readonly IPortableGitManager portableGitManager;
        readonly IOperatingSystem operatingSystem;

        [ImportingConstructor]
        public GitLfsManager(IPortableGitManager portableGitManager, IOperatingSystem operatingSystem)
        {
            this.portableGitManager = portableGitManager;
            this.operatingSystem = operatingSystem;
        }

        public string GetGitLfsDestinationDirectory()
        {
            // GetFullPath resolves a relative git path against the current directory before the
            // folder is taken.
            var gitDirectory = Path.GetDirectoryName(Path.GetFullPath(portableGitManager.GitExecutablePath));
            // An ".exe" git means a Windows layout: for example, for C:\pg\cmd\git.exe it looks
            // for C:\pg\cmd\git-lfs.exe. The comparison is case-sensitive.
            var gitLfsName = Path.GetExtension(portableGitManager.GitExecutablePath) == ".exe" ? "git-lfs.exe" : "git-lfs";
            if (operatingSystem.FileExists(Path.Combine(gitDirectory, gitLfsName)))
            {
                return gitDirectory;
            }

            var onPath = ExecutableSearch.FindOnPath("git-lfs");
            // Null means git-lfs was found in neither place.
            return onPath == null ? null : Path.GetDirectoryName(onPath);
        }
    }
}
