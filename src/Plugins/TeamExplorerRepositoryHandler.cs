/*
 * Registers a local repository in the current user's registry under a Git repositories key for
 * each of two version strings, so the repository is listed there. Each entry's subkey name is a
 * SHA-1 hash of the normalized working directory path, with the repository's name and path stored
 * as values.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using GitHub.Helpers;
using GitHub.Models;
using NLog;

namespace GitHub.Plugins
{
    [Export(typeof(IRepositoryHandler))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TeamExplorerRepositoryHandler : IRepositoryHandler
    {
        const string gitReposKeyFormat = @"Software\Microsoft\VisualStudio\{0}\TeamFoundation\GitSourceControl\Repositories";

        static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly IRegistry registry;

        [ImportingConstructor]
        public TeamExplorerRepositoryHandler(IRegistry registry)
        {
            Ensure.ArgumentNotNull(registry, nameof(registry));
            this.registry = registry;
        }

        public void OnRepositoryAdded(IRepositoryModel repository)
        {
            Ensure.ArgumentNotNull(repository, nameof(repository));
            // Only repositories with a local working directory can be registered.
            if (string.IsNullOrEmpty(repository.LocalWorkingDirectory))
                return;

            RegisterRepository(repository, "11.0");
            RegisterRepository(repository, "12.0");
        }

        void RegisterRepository(IRepositoryModel repository, string visualStudioVersion)
        {
            var reposKey = string.Format(CultureInfo.InvariantCulture,
                gitReposKeyFormat, visualStudioVersion);
            // Opened for writing. If the key for a version does not exist, nothing is created for
            // that version.
            using (var repos = registry.CurrentUser.OpenSubKey(reposKey, true))
            {
                if (repos == null)
                    return;

                var key = GetRepositoryKeyName(repository.LocalWorkingDirectory);
                using (var repo = repos.CreateSubKey(key))
                {
                    if (repo == null)
                    {
                        log.Warn(CultureInfo.InvariantCulture, "The subkey '{0}' of '{1}' is null.", key, reposKey);
                        return;
                    }

                    repo.SetValue("Name", repository.Name);
                    repo.SetValue("Path", repository.LocalWorkingDirectory);
                }

                // Set on the parent key after the entry is written, as a 32-bit unsigned value of
                // 1.
                repos.SetValue("RefreshList", 1u);
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase",
            Justification="This follows the format dictated by Visual Studio")]
        static string GetRepositoryKeyName(string repositoryPath)
        {
            // Lowercasing and trimming a trailing separator make "C:\Repo\" and "c:\repo" hash to
            // the same key.
            repositoryPath = repositoryPath.ToLowerInvariant().TrimEnd(Path.DirectorySeparatorChar);
            byte[] hash;
            using (var memoryStream = new MemoryStream(Encoding.Unicode.GetBytes(repositoryPath)))
            using (var algo = SHA1.Create())
                hash = algo.ComputeHash(memoryStream);

            // BitConverter gives uppercase hex pairs joined by dashes; removing the dashes leaves
            // 40 hex characters for the 20-byte SHA-1 hash.
            return BitConverter
                .ToString(hash)
                .Replace("-", string.Empty);
        }
    }
}
