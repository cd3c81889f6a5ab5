using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Reactive.Linq;
using GitHub.IO;

namespace GitHub.PortableGit.Helpers
{
    /// <summary>
    /// Git comes from the PortableGit package when the program ships it (PortableGit.7z next to
    /// the program, extracted like the other packages). Without the package, git is the program
    /// that the GIT_EXECUTABLE environment variable names, or else git on the PATH.
    /// </summary>
    [Export(typeof(IPortableGitManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PortableGitManager : PortablePackageManager, IPortableGitManager
    {
        public const string GitExecutableVariable = "GIT_EXECUTABLE";
        const string packageFileName = "PortableGit.7z";

        [ImportingConstructor]
        public PortableGitManager(IOperatingSystem operatingSystem, IProgram program, IZipArchive zipArchive)
            : base(operatingSystem, program, zipArchive)
        {
        }

        public string GitExecutablePath
        {
            get
            {
                var packaged = GetPathToCanary(GetPortableGitDestinationDirectory(false));
                if (OperatingSystem.FileExists(packaged))
                {
                    return packaged;
                }

                var setting = OperatingSystem.Environment.GetEnvironmentVariable(GitExecutableVariable);
                if (!string.IsNullOrEmpty(setting))
                {
                    return setting;
                }

                return ExecutableSearch.FindOnPath("git") ?? "git";
            }
        }

        public string EtcDirectoryPath
        {
            get { return Path.Combine(GetPortableGitDestinationDirectory(false), "etc"); }
        }

        public string GetPortableGitDestinationDirectory(bool createIfNeeded)
        {
            return GetPackageDestinationDirectory(createIfNeeded, true);
        }

        /// <summary>
        /// True when git is ready to run: the package is extracted, or none is shipped.
        /// </summary>
        public bool IsExtracted()
        {
            return !IsShipped || OperatingSystem.FileExists(GetPathToCanary(GetPortableGitDestinationDirectory(false)));
        }

        public IObservable<ProgressResult> ExtractGitIfNeeded()
        {
            return IsShipped
                ? ExtractPackageIfNeeded(packageFileName)
                : Observable.Return(new ProgressResult(100));
        }

        bool IsShipped
        {
            get { return OperatingSystem.FileExists(GetPackagePath(packageFileName)); }
        }

        protected override string GetPathToCanary(string rootDir)
        {
            return Path.Combine(rootDir, "cmd", "git.exe");
        }

        protected override string GetExpectedVersion()
        {
            return "1.9.5";
        }

        protected override string GetPackageName()
        {
            return "PortableGit";
        }
    }
}
