using System;
using System.Collections.Generic;
using System.IO;

namespace GitHub.IO
{
    /// <summary>
    /// The file system, environment and shell as the program uses them, so callers never touch
    /// System.IO directly for these.
    /// </summary>
    public interface IOperatingSystem
    {
        IEnvironment Environment { get; }

        IFile GetFile(string path);
        IDirectory GetDirectory(string path);
        IEnumerable<IFile> GetFiles(string path, string searchPattern, SearchOption searchOption);
        bool FileExists(string path);
        bool DirectoryExists(string path);
        void CreateDirectory(string path);
        Stream CreateFile(string path);
        IFile CreateTempFile();

        /// <summary>
        /// Throws DirectoryNotFoundException when the parent folder does not exist.
        /// </summary>
        string GetParentDirectory(string path);

        bool IsGitRepo(string path);
        bool ContainsGitDirectory(string path);

        /// <summary>
        /// Walks the folder (the user's profile when null) and reports the working directories of
        /// the repositories found, one batch per top-level folder.
        /// </summary>
        IObservable<IEnumerable<string>> FindLocalRepositories(string rootDirectory);

        IShellLink CreateShellLink();
        IShellLink GetShellLink(string path);
    }
}
