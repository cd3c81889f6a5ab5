/*
 * Runs the package managers and start-up clean-up against a temporary local application data
 * folder set through XDG_DATA_HOME, which Dispose restores and deletes. The real managers work
 * over OperatingSystemFacade and ZipFileArchive. WorkspaceJobTests.Fake.Of builds interface
 * objects whose named members return what the paired functions give, so each test supplies only
 * the members it relies on. Extraction is checked twice in the ignore-templates and tutorial
 * tests: once to unpack, then again to see that a second call finds the existing folder or
 * restores the packaged state.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.Models;
using GitHub.PortableGit.Helpers;
using GitHub.Services;
using GitHub.ViewModels;
using ReactiveUI;
using Xunit;

namespace GitHub.Tests
{
    // Packages shipped with the program (.gitignore templates, tutorial): extracted once into the
    // local application data folder, then found there by their canary file; what earlier runs left
    // there is cleaned up at start-up.
    public class PackageTests : IDisposable
    {
        readonly string appData = Path.Combine(Path.GetTempPath(), "packages-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Restored in Dispose; a null value removes the variable again.
        /// </summary>
        readonly string previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public PackageTests()
        {
            // Mono takes the local application data folder from XDG_DATA_HOME.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", appData);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
            if (Directory.Exists(appData)) Directory.Delete(appData, true);
        }

        [Fact]
        public void IgnoreTemplatesAreExtractedOnceThenFoundByTheirCanary()
        {
            var os = new OperatingSystemFacade(new GitHubEnvironment(new OperatingSystemInfo()));
            var manager = new IgnoreTemplatesPackageManager(os, new ProgramInfo(), new ZipFileArchive());
            var destination = ((IIgnoreTemplatesPackageManager)manager).GetPackageDestinationDirectory(false, true);
            // Guarantees the test extracts only under the temporary folder, never into the real
            // data folder.
            Assert.StartsWith(appData, destination);

            // The first call unpacks the package, and its progress ends at 100.
            Assert.Equal(100, manager.EnsureIgnoreTemplatesExtracted().ToList().Wait().Last().ProgressValue);
            Assert.True(File.Exists(Path.Combine(destination, "Node.gitignore")));
            Assert.True(File.Exists(Path.Combine(destination, "Global", "Windows.gitignore")));

            // After a file is overwritten, a second call reports a single 100 and leaves the file
            // as it is, so nothing was extracted again.
            File.WriteAllText(Path.Combine(destination, "VisualStudio.gitignore"), "kept");
            Assert.Equal(new[] { 100 }, manager.EnsureIgnoreTemplatesExtracted().ToList().Wait().Select(p => p.ProgressValue));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(destination, "VisualStudio.gitignore")));
        }

        // Extract PortableGit and write the Git Shell script: the shipped package is extracted once
        // while the progress dialog shows it, then shell.ps1 is written with the package's folder in it.
        [Fact]
        public void PortableGitIsExtractedWithProgressThenTheGitShellScriptIsWritten()
        {
            var programFolder = Path.Combine(appData, "program");
            Directory.CreateDirectory(programFolder);
            // Writes a zip under the expected package name, in which each entry's content is its
            // own path; the archive is written out when disposed, before any extraction reads it.
            using (var package = ZipFile.Open(Path.Combine(programFolder, "PortableGit.7z"), ZipArchiveMode.Create))
                foreach (var entry in new[] { "cmd/git.exe", "etc/gitconfig" })
                    using (var writer = new StreamWriter(package.CreateEntry(entry).Open()))
                        writer.Write(entry);
            var os = new OperatingSystemFacade(new GitHubEnvironment(new OperatingSystemInfo()));
            // The getter's method name is given, so the manager looks for the package in
            // programFolder.
            var program = WorkspaceJobTests.Fake.Of<IProgram>(("get_ExecutingAssemblyDirectory", _ => programFolder));
            var portableGit = new PortableGitManager(os, program, new ZipFileArchive());
            var progress = new ProgressViewModel(new MessageBus(), new WelcomeWizardState());
            // Replay with Connect records every ProgressValue from now on, so the 100 can still be
            // found after extraction even if it was raised earlier.
            var progressValues = progress.WhenAny(x => x.ProgressValue, x => x.Value).Replay();
            progressValues.Connect();
            var shell = WorkspaceJobTests.Fake.Of<IShellViewModel>(("get_ProgressDialog", _ => progress));
            var shellSetup = new GitHubShellSetupHelper(portableGit, new PoshGitPackageManager(os, program, new ZipFileArchive()),
                new GitLfsManager(portableGit, os), os, new AppEmbeddedResources(), program, new DeveloperEnvironment(os));
            // LFS filter setup completes at once without doing anything.
            var gitClient = WorkspaceJobTests.Fake.Of<IGitClient>(("SetUpGlobalGitLfsFilters", _ => Observable.Empty<System.Reactive.Unit>()));
            var extraction = new GitExtractionVisualHelper(new Lazy<IShellViewModel>(() => shell), os, portableGit, shellSetup, gitClient);

            // The data folder is fresh, so nothing has been extracted before this call.
            Assert.False(portableGit.IsExtracted());
            extraction.EnsureExtracted().Wait();

            Assert.True(portableGit.IsExtracted());
            // The executable path matches the cmd/git.exe entry written into the zip above.
            Assert.Equal(portableGit.GitExecutablePath, Path.Combine(portableGit.GetPortableGitDestinationDirectory(false), "cmd", "git.exe"));
            // The timeout turns progress that never reaches 100 into a failure instead of a hang.
            Assert.Equal(100, progressValues.Where(x => x == 100).FirstAsync().Timeout(TimeSpan.FromSeconds(10)).Wait());
            var script = File.ReadAllText(Path.Combine(os.Environment.LocalGitHubApplicationDataPath, "shell.ps1"));
            Assert.Contains("Join-Path $root \"PortableGit_1.9.5\"", script);
            // The program lies under the local application data folder, so the script finds it from there.
            Assert.Contains("Resolve-Path \"$env:LocalAppData" + Path.DirectorySeparatorChar + "program\"", script);
        }

        [Fact]
        public void TheTutorialStartsFromItsPackageAndJoinsTheSourceList()
        {
            var os = new OperatingSystemFacade(new GitHubEnvironment(new OperatingSystemInfo()));
            var manager = new TutorialRepositoryPackageManager(os, new ProgramInfo(), new ZipFileArchive());
            var settings = new UserSettingsModel(WorkspaceJobTests.Fake.Of<ISharedCache>());
            IRepositoryModel added = null;
            // Captures the repository the tutorial adds and completes with a single Unit so Start
            // can go on.
            var sourceList = WorkspaceJobTests.Fake.Of<ISourceList>(("AddRepository", args =>
            {
                added = args[0] as IRepositoryModel;
                return Observable.Return(System.Reactive.Unit.Default);
            }));
            var tutorial = new TutorialSequence(manager, settings, sourceList, WorkspaceJobTests.Fake.Of<GitHub.ViewModels.IAppContext>());

            var edited = Path.Combine(manager.GetRepositoryPath(), "README.md");
            // The second pass checks that Start restores README.md from the package after the
            // first pass overwrote it.
            for (var run = 0; run < 2; run++)
            {
                tutorial.Start().Wait();
                Assert.True(settings.HasSeenTutorial);
                Assert.True(added.IsTutorial);
                Assert.Equal(manager.GetRepositoryPath(), added.LocalWorkingDirectory);
                Assert.True(LibGit2Sharp.Repository.IsValid(added.LocalWorkingDirectory));
                Assert.NotEqual("edited", File.ReadAllText(edited));
                // A second start begins again from the packaged state.
                File.WriteAllText(edited, "edited");
            }
        }

        [Fact]
        public void StartUpDeletesLeftoverFoldersAndOtherVersionsOfThePackages()
        {
            var root = Path.Combine(appData, "GitHub");
            // Leftovers and folders to keep each get an inner subfolder, so the clean-up has to
            // delete recursively.
            var leftovers = new[] { "old.deleteme", Guid.NewGuid().ToString(), "abcdefgh.xyz", "PoshGit_0ld", "IgnoreTemplates_0ld", "TutorialRepository_0ld" };
            var kept = new[] { "IgnoreTemplates_d0aa732a2b4666b3029e2320f1a06cd39e99c9fc", "Projects" };
            foreach (var name in leftovers.Concat(kept))
                Directory.CreateDirectory(Path.Combine(root, name, "inner"));

            // The start-up step over the clean-up services of the program's container; the
            // container can't give the start-up manager itself, as two of its imports need WPF.
            using (var container = GitHub.AppStartup.Bootstrapper.CreateContainer())
            {
                // Only the fourteenth argument, the lazy CleanupManager, is real; this works only
                // while CleanupDeletedDirectories uses nothing else.
                new StartupManager(null, null, null, null, null, null, null, null, null, null, null, null, null,
                    new Lazy<CleanupManager>(container.GetExportedValue<CleanupManager>), null).CleanupDeletedDirectories();
                // The ordinal sort puts IgnoreTemplates_ before Projects, matching the order of
                // kept.
                Func<string[]> left = () => Directory.GetDirectories(root).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal).ToArray();
                // Deletion may finish after the call returns, so the test polls for up to ten
                // seconds. On timeout, the assertion reports what is left.
                SpinWait.SpinUntil(() => left().SequenceEqual(kept), TimeSpan.FromSeconds(10));
                Assert.Equal(kept, left());
            }
        }
    }
}
