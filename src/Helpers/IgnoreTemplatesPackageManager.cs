/*
 * Supplies the package-specific details (canary file path, expected version and package name) that
 * PortablePackageManager needs to extract the ignore-templates archive. It exposes extraction and
 * the destination lookup through IIgnoreTemplatesPackageManager, and is exported as one shared MEF
 * part under both ICleanupService and that interface.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using GitHub.IO;

namespace GitHub.Helpers
{
    [Export(typeof(ICleanupService))]
    [Export(typeof(IIgnoreTemplatesPackageManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class IgnoreTemplatesPackageManager : PortablePackageManager, IIgnoreTemplatesPackageManager
    {
        [ImportingConstructor]
        public IgnoreTemplatesPackageManager(IOperatingSystem operatingSystem, IProgram program, IZipArchive zipArchive) :
            base(operatingSystem, program, zipArchive)
        {}

        protected override string GetPathToCanary(string rootDir)
        {
            // A null rootDir is replaced with a placeholder directory name, because Path.Combine
            // throws ArgumentNullException on a null argument.
            return Path.Combine(rootDir ?? "___NOTHERE___LOL", "VisualStudio.gitignore");
        }

        protected override string GetExpectedVersion()
        {
            return "d0aa732a2b4666b3029e2320f1a06cd39e99c9fc";
        }

        protected override string GetPackageName()
        {
            return "IgnoreTemplates";
        }

        public IObservable<ProgressResult> EnsureIgnoreTemplatesExtracted()
        {
            return ExtractPackageIfNeeded("gitignore.7z");
        }

        /// <summary>
        /// This explicit interface implementation forwards to the inherited protected method, so
        /// callers can reach it only through the interface.
        /// </summary>
        string IIgnoreTemplatesPackageManager.GetPackageDestinationDirectory(bool isPortable, bool isTesting)
        {
            return GetPackageDestinationDirectory(isPortable, isTesting);
        }
    }
}
