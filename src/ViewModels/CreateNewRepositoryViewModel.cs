/*
 * Runs the create-repository form. The name and base path feed a chain of derived properties (safe
 * name, child folder, full path) and validators, and only the two validators' results decide
 * whether CreateNewRepository may run. Creation runs on the task pool: it creates the folder,
 * initializes a repository there and copies the selected .gitignore template, then saves the
 * template choice and adds the path to the source list. DropDirectory switches the child folder to
 * a dropped folder's name until Reset clears that mode and restores the saved base path.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.Models;
using GitHub.Validation;
using NLog;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.ViewModels
{
    /// <summary>
    /// The Create tab: makes a new local repository (git init) named after the repository in the
    /// chosen folder, or in a folder dropped on the dashboard, puts the chosen .gitignore template
    /// in it and adds it to the repository list.
    /// </summary>
    [Export(typeof(ICreateNewRepositoryViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CreateNewRepositoryViewModel : ReactiveObject, ICreateNewRepositoryViewModel
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly IOperatingSystem operatingSystem;
        readonly IWindows windows;
        readonly IRepositoryFactory repositoryFactory;
        readonly ISourceList sourceList;
        readonly IUserSettingsModel userSettings;
        readonly ObservableAsPropertyHelper<string> safeRepositoryName;
        readonly ObservableAsPropertyHelper<string> childRepositoryPath;
        readonly ObservableAsPropertyHelper<string> fullPath;
        readonly ObservableAsPropertyHelper<ReactivePropertyValidator> repositoryNameChangeValidator;
        readonly ObservableAsPropertyHelper<bool> canCreateRepository;
        readonly ObservableAsPropertyHelper<bool> isCreateInProgress;

        string repositoryName;
        /// <summary>
        /// The folder the new repository goes in. It starts as the saved base path and is replaced
        /// by the browse dialog or by a dropped folder's parent.
        /// </summary>
        string baseRepositoryPath;
        bool isCreatingFromDroppedDirectory;
        /// <summary>
        /// Set only by DropDirectory and cleared by ResetState. While
        /// IsCreatingFromDroppedDirectory is true it is the child folder, so editing the name then
        /// no longer moves where the repository goes.
        /// </summary>
        string droppedDirectoryName;

        [ImportingConstructor]
        public CreateNewRepositoryViewModel(
            IOperatingSystem operatingSystem,
            IWindows windows,
            IRepositoryFactory repositoryFactory,
            ISourceList sourceList,
            IGitIgnoreTemplatesViewModel gitIgnoreTemplates,
            IUserSettingsModel userSettings)
        {
            Ensure.ArgumentNotNull(operatingSystem, "operatingSystem");
            Ensure.ArgumentNotNull(windows, "windows");
            Ensure.ArgumentNotNull(repositoryFactory, "repositoryFactory");
            Ensure.ArgumentNotNull(sourceList, "sourceList");
            Ensure.ArgumentNotNull(gitIgnoreTemplates, "gitIgnoreTemplates");
            Ensure.ArgumentNotNull(userSettings, "userSettings");

            this.operatingSystem = operatingSystem;
            this.windows = windows;
            this.repositoryFactory = repositoryFactory;
            this.sourceList = sourceList;
            this.userSettings = userSettings;
            GitIgnoreTemplates = gitIgnoreTemplates;

            // Both a null name and the initial value give an empty string, so ChildRepositoryPath
            // is empty and FullPath stays null until a name is typed.
            safeRepositoryName = this.WhenAny(x => x.RepositoryName, x => x.Value)
                .Select(x => x != null ? GitClient.GetSafeRepositoryName(x) : string.Empty)
                .ToProperty(this, x => x.SafeRepositoryName, string.Empty);

            // A dropped folder is made a repository where it is, whatever the name says.
            childRepositoryPath = this.WhenAny(x => x.SafeRepositoryName, x => x.IsCreatingFromDroppedDirectory,
                    (name, dropped) => dropped.Value ? droppedDirectoryName : name.Value)
                .ToProperty(this, x => x.ChildRepositoryPath);

            // CombinePath gives null until both parts are usable. For example, base C:\Repos and
            // safe name my-repo give C:\Repos\my-repo.
            fullPath = this.WhenAny(x => x.BaseRepositoryPath, x => x.ChildRepositoryPath,
                    (basePath, child) => CombinePath(basePath.Value, child.Value))
                .ToProperty(this, x => x.FullPath);

            // WhereNotNull keeps a null name, as set by ResetState, from being validated;
            // ResetState resets this validator itself instead.
            RepositoryNameValidator = ReactivePropertyValidator.ForObservable(this.WhenAny(x => x.RepositoryName, x => x.Value).WhereNotNull())
                .IfNullOrEmpty("Please enter a repository name")
                .IfTrue(x => x.Length > 100, "Repository name must be fewer than 100 characters");

            // Checked again when the name changes too, since a repository may already be at the
            // full path.
            BaseRepositoryPathValidator = ReactivePropertyValidator.ForObservable(
                    this.WhenAny(x => x.BaseRepositoryPath, x => x.FullPath, (basePath, _) => basePath.Value))
                .IfNullOrEmpty("Please enter a repository path")
                .IfTrue(x => x.Length > 200, "Path too long")
                .IfContainsInvalidPathChars("Path contains invalid characters")
                .IfPathNotRooted("Please enter a valid path")
                .IfTrue(_ => FullPath != null && operatingSystem.ContainsGitDirectory(FullPath),
                    "A repository already exists at this location");

            // The name is shown as it will be created when characters had to be replaced.
            repositoryNameChangeValidator = this.WhenAny(x => x.RepositoryName, x => x.SafeRepositoryName,
                    (name, safeName) => new { name = name.Value, safeName = safeName.Value })
                .Select(x => (ReactivePropertyValidator)ReactivePropertyValidator.ForObservable(Observable.Return(x.name))
                    .IfTrue(name => !String.IsNullOrEmpty(name) && name != x.safeName,
                        String.Format(CultureInfo.CurrentCulture, "Will be created as {0}", x.safeName)))
                .ToProperty(this, x => x.RepositoryNameChangeValidator);

            // RepositoryNameChangeValidator is not part of this, so a name that will be altered
            // can still be created.
            var canCreate = this.WhenAny(
                x => x.RepositoryNameValidator.ValidationResult.IsValid,
                x => x.BaseRepositoryPathValidator.ValidationResult.IsValid,
                (name, path) => name.Value && path.Value);

            CreateNewRepository = ReactiveCommand.CreateAsyncObservable(canCreate, _ => CreateRepository());
            // Critical exceptions are passed over. Any other failure is logged with the target
            // path and shown to the user as the translated RepoCreationFailed message.
            CreateNewRepository.ThrownExceptions.Subscribe(ex =>
            {
                if (ex.IsCriticalException()) return;

                log.Error(String.Format(CultureInfo.InvariantCulture, "Error creating a repository at '{0}'", FullPath), ex);
                var translation = StandardUserErrors.Translator.Value.GetUserErrorTranslation(ErrorType.RepoCreationFailed, ex);
                UserError.Throw(new CreateRepositoryUserError(translation.ErrorMessage, translation.CauseOrResolution, innerException: ex));
            });

            isCreateInProgress = CreateNewRepository.IsExecuting
                .ToProperty(this, x => x.IsCreateInProgress);

            // StartWith(false) lets CombineLatest emit before the command first runs. The result
            // is false while a creation is running, so the form cannot start a second one.
            canCreateRepository = canCreate
                .CombineLatest(CreateNewRepository.IsExecuting.StartWith(false), (can, creating) => can && !creating)
                .ToProperty(this, x => x.CanCreateRepository);

            BrowseRepositoryPath = ReactiveCommand.Create();
            BrowseRepositoryPath.Subscribe(_ => BrowseForBasePath());

            Reset = ReactiveCommand.CreateAsyncObservable(_ => ResetState());
            Reset.ThrownExceptions.Subscribe(ex => log.Error("Could not reset the create repository tab", ex));

            // Set after every WhenAny chain exists, so the initial path flows through FullPath and
            // the path validator.
            BaseRepositoryPath = userSettings.GetBaseRepositoryPath();
        }

        public ReactiveCommand<Unit> CreateNewRepository { get; private set; }
        public ReactiveCommand<object> BrowseRepositoryPath { get; private set; }
        public ReactiveCommand<Unit> Reset { get; private set; }

        public string RepositoryName
        {
            get { return repositoryName; }
            set { this.RaiseAndSetIfChanged(ref repositoryName, value); }
        }

        public ReactivePropertyValidator RepositoryNameValidator { get; private set; }

        public string BaseRepositoryPath
        {
            get { return baseRepositoryPath; }
            set { this.RaiseAndSetIfChanged(ref baseRepositoryPath, value); }
        }

        public string ChildRepositoryPath
        {
            get { return childRepositoryPath.Value; }
        }

        public string FullPath
        {
            get { return fullPath.Value; }
        }

        public ReactivePropertyValidator BaseRepositoryPathValidator { get; private set; }

        public bool IsCreatingFromDroppedDirectory
        {
            get { return isCreatingFromDroppedDirectory; }
            private set { this.RaiseAndSetIfChanged(ref isCreatingFromDroppedDirectory, value); }
        }

        public bool CanCreateRepository
        {
            get { return canCreateRepository.Value; }
        }

        public bool IsCreateInProgress
        {
            get { return isCreateInProgress.Value; }
        }

        public IGitIgnoreTemplatesViewModel GitIgnoreTemplates { get; private set; }

        public ReactivePropertyValidator RepositoryNameChangeValidator
        {
            get { return repositoryNameChangeValidator.Value; }
        }

        public string SafeRepositoryName
        {
            get { return safeRepositoryName.Value; }
        }

        /// <summary>
        /// The folder becomes the repository: its parent is the base path and its name the
        /// repository's name.
        /// </summary>
        public void DropDirectory(IDirectory directory)
        {
            Ensure.ArgumentNotNull(directory, "directory");

            // Stored before IsCreatingFromDroppedDirectory is raised, because the child-path chain
            // reads this field when that flag changes; set the other way round, it would read a
            // stale or null name.
            droppedDirectoryName = directory.Name;
            IsCreatingFromDroppedDirectory = true;
            RepositoryName = directory.Name;
            // Example: a dropped C:\Work\proj gives base C:\Work and child proj, so FullPath is
            // the dropped folder itself.
            BaseRepositoryPath = operatingSystem.GetParentDirectory(directory.FullName);
        }

        IObservable<Unit> CreateRepository()
        {
            // FullPath is read once at the start of the run, so edits made to the form during the
            // run do not change where it creates.
            return Observable.Start(() =>
            {
                var path = FullPath;
                // Checked again here because the validator's result may be out of date by the time
                // the command runs. Returning null ends the run without a path, so WhereNotNull
                // skips saving and adding.
                if (operatingSystem.ContainsGitDirectory(path))
                {
                    StandardUserErrors.ShowUserThatRepoAlreadyExists(RepositoryName, path);
                    return null;
                }

                log.Info(CultureInfo.InvariantCulture, "Creating and initializing a new local repository at '{0}'", path);
                operatingSystem.CreateDirectory(path);
                // The repository object from InitRepository is disposed at once; only what it
                // leaves on disk is used.
                using (repositoryFactory.InitRepository(path)) { }

                var template = GitIgnoreTemplates.SelectedItem;
                var gitIgnorePath = Path.Combine(path, ".gitignore");
                // An existing .gitignore is never overwritten. Nothing is copied when no template
                // is selected or the template cannot be copied.
                if (template != null && template.CanCopy && !operatingSystem.FileExists(gitIgnorePath))
                    template.CopyTo(gitIgnorePath, false);

                return path;
            }, RxApp.TaskpoolScheduler)
            .WhereNotNull()
            .SelectMany(path => GitIgnoreTemplates.SaveSelected.ExecuteAsync()
                .ContinueAfter(() => sourceList.AddRepository(path)))
            .AsCompletion();
        }

        void BrowseForBasePath()
        {
            // The base path changes only when the dialog succeeded with a path; a cancel leaves it
            // as it was.
            var result = windows.BrowseForDirectory(BaseRepositoryPath, "Select a folder for the new repository");
            if (result.Success && result.SelectedPath != null)
                BaseRepositoryPath = result.SelectedPath;
        }

        IObservable<Unit> ResetState()
        {
            // Defer makes the state changes happen each time the command executes, not when this
            // method builds the observable.
            return Observable.Defer(() =>
            {
                IsCreatingFromDroppedDirectory = false;
                droppedDirectoryName = null;
                RepositoryName = null;
                BaseRepositoryPath = userSettings.GetBaseRepositoryPath();
                // The name validator is reset after the fields are cleared, followed by selecting
                // the default .gitignore template.
                return RepositoryNameValidator.ResetAsync()
                    .ContinueAfter(() => GitIgnoreTemplates.SelectDefault.ExecuteAsync());
            });
        }

        static string CombinePath(string basePath, string child)
        {
            // Returning null instead of combining makes FullPath mean there is no usable path,
            // which the path validator's existing-repository check then skips.
            if (String.IsNullOrEmpty(basePath) || String.IsNullOrEmpty(child)
                || basePath.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return null;
            return Path.Combine(basePath, child);
        }
    }
}
