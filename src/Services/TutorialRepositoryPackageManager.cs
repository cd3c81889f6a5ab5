/*
 * Extracts the bundled "tutorial.7z" package through the PortablePackageManager base class, which
 * is steered by the overridden package name, expected version and canary path. It is a shared MEF
 * part exported as both a cleanup service and the tutorial package manager.
 * ExtractTutorialRepository first deletes any existing extraction, then extracts; if that fails it
 * retries once with a new random expected version, and if the retry fails too it logs and
 * completes without results. The repository ends up in a "new-repo" folder under the package
 * destination directory.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.IO;
using NLog;
using static GitHub.CoreUtility;

namespace GitHub.Services
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (ICleanupService))]
    [Export(typeof (ITutorialRepositoryPackageManager))]
    public class TutorialRepositoryPackageManager : PortablePackageManager,
        ITutorialRepositoryPackageManager
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        const string repositoryName = "new-repo";
        string tutorialIdentifier;

        [ImportingConstructor]
        public TutorialRepositoryPackageManager(IOperatingSystem operatingSystem,
            IProgram program, IZipArchive zipArchive)
            : base(operatingSystem, program, zipArchive)
        {
            // Reported by GetExpectedVersion; replaced by a random GUID after a failed extraction,
            // so the retry and later calls on this shared instance see a different expected
            // version.
            tutorialIdentifier = "d0aa732a2b4666b3029e2320f1a06cd39e99c9fc";
        }

        protected override string GetPathToCanary(string rootDir)
        {
            // just return anything that's based in the rootDir so that the base
            // class never thinks we're too far along in the process
            return Path.Combine(rootDir ?? "___NOTHERE___LOL", "LOL_THIS_IS_A_LIE_ALWAYS_RE_EXTRACT");
        }

        protected override string GetExpectedVersion()
        {
            return this.tutorialIdentifier;
        }

        protected override string GetPackageName()
        {
            return "TutorialRepository";
        }

        public IObservable<ProgressResult> ExtractTutorialRepository()
        {
            IObservable<Unit> ret = Observable.Return(Unit.Default);

            // Existence is checked on the repository folder, but the whole package destination
            // directory that contains it is deleted.
            if (OperatingSystem.DirectoryExists(GetRepositoryPath()))
            {
                ret = FastDeleteDirectory(GetPackageDestinationDirectory(false, true));
            }

            // ContinueAfter starts extraction only after the deletion observable finishes.
            return ret.ContinueAfter(() => ExtractPackageIfNeeded("tutorial.7z"))
                .Catch<ProgressResult, Exception>(ex => {
                    log.Warn("Failed to extract tutorial repository: " + GetRepositoryPath(), ex);
                    tutorialIdentifier = Guid.NewGuid().ToString();
                    return ExtractPackageIfNeeded("tutorial.7z");
                })
                .Catch<ProgressResult, Exception>(ex => {
                    log.Warn("Failed to extract tutorial repository: " + GetRepositoryPath(), ex);
                    // A second failure is swallowed: subscribers just see completion with no
                    // progress results.
                    return Observable.Empty<ProgressResult>();
                              });
        }

        public string GetRepositoryPath()
        {
            return Path.Combine(GetPackageDestinationDirectory(false, true), repositoryName);
        }
    }
}
