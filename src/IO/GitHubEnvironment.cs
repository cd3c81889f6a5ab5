/*
 * Gives the rest of the program the process environment through IEnvironment, as a shared MEF
 * part. Command line, exit, current directory and environment variables come straight from
 * System.Environment. The OS version comes from the injected OperatingSystemInfo. Every folder
 * path goes through GetFolderPath.
 */
using System;
using System.ComponentModel.Composition;

namespace GitHub.IO
{
    [Export(typeof(IEnvironment))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class GitHubEnvironment : IEnvironment
    {
        readonly OperatingSystemInfo operatingSystemInfo;

        [ImportingConstructor]
        public GitHubEnvironment(OperatingSystemInfo operatingSystemInfo)
        {
            this.operatingSystemInfo = operatingSystemInfo;
        }

        public string[] GetCommandLineArgs()
        {
            return Environment.GetCommandLineArgs();
        }

        public void Exit(int exitCode)
        {
            // Ends the whole process at once with this code; code after the call does not run.
            Environment.Exit(exitCode);
        }

        public string CurrentDirectory
        {
            get { return Environment.CurrentDirectory; }
        }

        public System.OperatingSystem OSVersion
        {
            get { return operatingSystemInfo.Version; }
        }

        public PathString LocalGitHubApplicationDataPath
        {
            // Only computes the path; no folder is created here.
            get { return GetFolderPath(Environment.SpecialFolder.LocalApplicationData).Combine("GitHub"); }
        }

        public PathString DesktopPath
        {
            get { return GetFolderPath(Environment.SpecialFolder.DesktopDirectory); }
        }

        public PathString ProgramsPath
        {
            get { return GetFolderPath(Environment.SpecialFolder.Programs); }
        }

        public PathString UserProfilePath
        {
            get { return GetFolderPath(Environment.SpecialFolder.UserProfile); }
        }

        public PathString GetFolderPath(Environment.SpecialFolder folder)
        {
            // The returned string becomes a PathString through that type's implicit conversion
            // from string.
            return Environment.GetFolderPath(folder);
        }

        public string GetEnvironmentVariable(string variable)
        {
            return Environment.GetEnvironmentVariable(variable);
        }
    }
}
