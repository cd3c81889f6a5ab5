using System;

namespace GitHub.IO
{
    public interface IEnvironment
    {
        string[] GetCommandLineArgs();
        void Exit(int exitCode);
        string CurrentDirectory { get; }
        System.OperatingSystem OSVersion { get; }

        /// <summary>
        /// The program's own folder under the user's local application data, where packages are
        /// extracted and shortcuts kept.
        /// </summary>
        PathString LocalGitHubApplicationDataPath { get; }
        PathString DesktopPath { get; }
        PathString ProgramsPath { get; }
        PathString UserProfilePath { get; }
        PathString GetFolderPath(Environment.SpecialFolder folder);
        string GetEnvironmentVariable(string variable);
    }
}
