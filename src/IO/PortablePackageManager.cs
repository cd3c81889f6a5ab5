using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using NLog;

namespace GitHub.IO
{
    /// <summary>
    /// A package is an archive shipped next to the program and extracted into a folder named
    /// after the package and its expected version under the local application data folder, e.g.
    /// %LOCALAPPDATA%\GitHub\IgnoreTemplates_d0aa73…. The package counts as extracted when its
    /// canary file is in that folder, so a new expected version extracts again into a new folder.
    /// </summary>
    public abstract class PortablePackageManager : ICleanupService
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly IProgram program;
        readonly IZipArchive zipArchive;

        protected PortablePackageManager(IOperatingSystem operatingSystem, IProgram program, IZipArchive zipArchive)
        {
            Ensure.ArgumentNotNull(operatingSystem, "operatingSystem");
            Ensure.ArgumentNotNull(program, "program");
            Ensure.ArgumentNotNull(zipArchive, "zipArchive");

            OperatingSystem = operatingSystem;
            this.program = program;
            this.zipArchive = zipArchive;
        }

        protected IOperatingSystem OperatingSystem { get; private set; }

        /// <summary>
        /// A file inside the extracted package whose presence shows the extraction finished.
        /// </summary>
        protected abstract string GetPathToCanary(string rootDir);
        protected abstract string GetExpectedVersion();
        protected abstract string GetPackageName();

        public string GetPackageNameWithVersion()
        {
            return GetPackageName() + "_" + GetExpectedVersion();
        }

        protected string GetPackageDestinationDirectory(bool createIfNeeded, bool includeExpectedVersion)
        {
            var directory = OperatingSystem.Environment.LocalGitHubApplicationDataPath
                .Combine(includeExpectedVersion ? GetPackageNameWithVersion() : GetPackageName());
            if (createIfNeeded)
            {
                OperatingSystem.CreateDirectory(directory);
            }
            return directory;
        }

        protected string GetPackagePath(string packageFileName)
        {
            return Path.Combine(program.ExecutingAssemblyDirectory, packageFileName);
        }

        /// <summary>
        /// Reports 100 at once when the canary is there. Otherwise the archive is extracted into
        /// a randomly named folder, which replaces the destination only when complete; a failed
        /// extraction leaves that folder for the Scavenger.
        /// </summary>
        protected IObservable<ProgressResult> ExtractPackageIfNeeded(string packageFileName)
        {
            return Observable.Defer(() =>
            {
                var destination = GetPackageDestinationDirectory(false, true);
                if (OperatingSystem.FileExists(GetPathToCanary(destination)))
                {
                    return Observable.Return(new ProgressResult(100));
                }

                var root = OperatingSystem.Environment.LocalGitHubApplicationDataPath;
                OperatingSystem.CreateDirectory(root);
                var extractionDirectory = root.Combine(Path.GetRandomFileName());
                var removeIncomplete = OperatingSystem.DirectoryExists(destination)
                    ? FastDeleteDirectory(destination)
                    : Observable.Return(Unit.Default);

                log.Info("Extracting '{0}' to '{1}'", packageFileName, destination);
                return removeIncomplete
                    .SelectMany(_ => zipArchive.ExtractToDirectory(GetPackagePath(packageFileName), extractionDirectory))
                    .Concat(Observable.Defer(() =>
                    {
                        Directory.Move(extractionDirectory, destination);
                        return Observable.Return(new ProgressResult(100));
                    }));
            }).SubscribeOn(Scheduler.Default);
        }

        /// <summary>
        /// Renames the folder out of the way at once, then deletes it. A folder that can't be
        /// deleted keeps its GUID name, which the Scavenger removes later.
        /// </summary>
        protected IObservable<Unit> FastDeleteDirectory(string path)
        {
            return Observable.Start(() =>
            {
                var doomed = Path.Combine(Path.GetDirectoryName(path), Guid.NewGuid().ToString());
                Directory.Move(path, doomed);
                try
                {
                    OperatingSystem.GetDirectory(doomed).Delete(true);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    log.Warn(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Could not delete '{0}'", doomed), ex);
                }
            }, Scheduler.Default);
        }

        /// <summary>
        /// Deletes the folders of this package's other versions.
        /// </summary>
        public IObservable<Unit> Clean()
        {
            return Observable.Defer(() =>
            {
                var root = OperatingSystem.Environment.LocalGitHubApplicationDataPath;
                if (!OperatingSystem.DirectoryExists(root))
                {
                    return Observable.Return(Unit.Default);
                }

                var current = GetPackageNameWithVersion();
                var prefix = GetPackageName() + "_";
                return OperatingSystem.GetDirectory(root).EnumerateDirectories()
                    .Where(d => d.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                        && !string.Equals(d.Name, current, StringComparison.OrdinalIgnoreCase))
                    .Select(d => FastDeleteDirectory(d.FullName))
                    .Concat()
                    .DefaultIfEmpty()
                    .TakeLast(1);
            });
        }
    }
}
