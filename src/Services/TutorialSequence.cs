/*
 * Registers the bundled tutorial repository with the user's repository list. Start builds a
 * repository model pointing at the extracted path, runs the package manager's extraction, then on
 * the main thread adds the model to the source list and records that the tutorial was seen. End
 * gives back a single Unit for any repository.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.Extensions;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.Services
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ITutorialSequence))]
    public class TutorialSequence : ITutorialSequence
    {
        private readonly ITutorialRepositoryPackageManager packageManager;
        private readonly IUserSettingsModel userSettings;
        private readonly ISourceList sourceList;
        private readonly IAppContext appContext;

        [ImportingConstructor]
        public TutorialSequence(
            ITutorialRepositoryPackageManager packageManager,
            IUserSettingsModel userSettings,
            ISourceList sourceList,
            IAppContext appContext)
        {
            this.packageManager = packageManager;
            this.userSettings = userSettings;
            this.sourceList = sourceList;
            this.appContext = appContext;
        }

        // Return Unit so we ContinueAfter
        public IObservable<Unit> Start()
        {
            // Deferred so the path and model are built at subscription time, and each subscription
            // runs its own extraction.
            return Observable.Defer(() =>
            {
                var repoPath = packageManager.GetRepositoryPath();
                // The working directory is the extracted repository path and the .git path sits
                // inside it, matching what the package manager extracts.
                var model = new CachedRepository()
                {
                    Description = "The tutorial repository.",
                    HasDeployedGitIgnore = true,
                    IsCollaborator = true,
                    IsPrivate = true,
                    IsTutorial = true,
                    IsLostOnDisk = false,
                    LocalDotGitPath = Path.Combine(repoPath, ".git"),
                    LocalWorkingDirectory = repoPath,
                    Name = "Tutorial",
                    DefaultBranch = "master",
                    Owner = ""
                };

                var tutorialModel = new RepositoryModel(model, appContext);

                // ObserveOn moves work to the UI scheduler before the list is changed; the seen
                // flag is set only after AddRepository emits, so a failed extraction, which yields
                // no items, leaves it unset.
                return
                    packageManager.ExtractTutorialRepository()
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .ContinueAfter(() => sourceList.AddRepository(tutorialModel))
                        .Do(_ => userSettings.HasSeenTutorial = true)
                        .SelectUnit();
            });
        }

        public IObservable<Unit> End(IRepositoryModel repository)
        {
            // Either branch hands the caller exactly one Unit followed by completion, without
            // touching the repository.
            if (!repository.IsTutorial)
                return Observable.Return(Unit.Default);

            // Convert Repository => Unit
            return Observable.Return(repository).SelectUnit();
        }
    }
}
