/*
 * Deletes leftover folders found directly under the local application data path that IEnvironment
 * supplies. Clean defers the scan until subscription, so every subscription enumerates the folder
 * again. IsRemnant picks names ending in .deleteme or .deletme, names that parse as a GUID, and
 * eight-dot-three names. SafeDelete removes each match recursively, and the caller sees one
 * completion.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive;
using System.Reactive.Linq;
using System.Linq;
using GitHub.Extensions;
using GitHub.IO;

namespace GitHub.Services
{
    [Export(typeof(ICleanupService))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class Scavenger : ICleanupService
    {
        readonly IOperatingSystem operatingSystem;
        readonly IEnvironment environment;

        [ImportingConstructor]
        public Scavenger(IOperatingSystem operatingSystem, IEnvironment environment)
        {
            Ensure.ArgumentNotNull(operatingSystem, nameof(operatingSystem));
            Ensure.ArgumentNotNull(environment, nameof(environment));

            this.operatingSystem = operatingSystem;
            this.environment = environment;
        }

        public IObservable<Unit> Clean()
        {
            return Observable.Defer(ScavengeFailedExtractsAndDeletions);
        }

        IObservable<Unit> ScavengeFailedExtractsAndDeletions()
        {
            var remnants = operatingSystem.GetDirectory(environment.LocalGitHubApplicationDataPath)
                .EnumerateDirectories()
                .Where(IsRemnant);

            // Select is lazy, so each delete runs only when Concat pulls the next folder, one
            // folder at a time.
            return remnants.Select(SafeDelete).Concat().AsCompletion();
        }

        static bool IsRemnant(IDirectory directory)
        {
            var name = directory.Name;
            Guid guid;
            return name.EndsWith(".deleteme", StringComparison.OrdinalIgnoreCase) ||
                name.EndsWith(".deletme", StringComparison.OrdinalIgnoreCase) ||
                Guid.TryParse(name, out guid) ||
                IsRandomFolderName(name);
        }

        private static bool IsRandomFolderName(string folderName)
        {
            var parts = folderName.Split('.');
            // Example: "abcdefgh.xyz" splits into parts of length 8 and 3 and matches, but
            // "abcdefgh.xyz.tmp" has three parts and does not.
            return (parts.Length == 2 && parts[0].Length == 8 && parts[1].Length == 3);
        }

        static IObservable<Unit> SafeDelete(IDirectory directory)
        {
            try
            {
                directory.Delete(true);
            }
            catch (Exception ex)
            {
                // Critical exceptions are rethrown, while any other failure leaves that folder in
                // place and the scan moves on to the next one.
                if (ex.IsCriticalException())
                {
                    throw;
                }
                // silently fail
            }
            return Observable.Return(Unit.Default);
        }
    }
}
