using System;

namespace GitHub.PortableGit.Helpers
{
    public interface IPortableGitManager
    {
        /// <summary>
        /// The git program that the program runs: see PortableGitManager.
        /// </summary>
        string GitExecutablePath { get; }
        string EtcDirectoryPath { get; }
        string GetPortableGitDestinationDirectory(bool createIfNeeded);
        string GetPackageNameWithVersion();
        bool IsExtracted();
        IObservable<ProgressResult> ExtractGitIfNeeded();
    }
}
