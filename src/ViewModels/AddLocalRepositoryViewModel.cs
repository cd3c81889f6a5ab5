/*
 * Lets the user pick an existing local folder and add it as a repository through the source list,
 * and offers a shortcut to the create tab. FullPath drives two chained validators: the first
 * checks the path's shape, and the second checks the directory exists and is a git repository. The
 * second only sees paths after the first has reported valid. The Add command is enabled only while
 * both validators are valid. Browse, Reset and the create-tab switch all change or read FullPath,
 * which is the single piece of shared state.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.UI;
using ReactiveUI;
using System.Globalization;
using GitHub.Validation;
using GitHub.Extensions;

namespace GitHub.ViewModels
{
    /// <summary>
    /// The AddLocalRepositoryViewModel should be largely responsible for validating of this view
    /// and making calls to any controls that are being manipulated by the window.  As such it
    /// should have very few opinions on what our stub does, what our git does, what the
    /// final folder structure should be and should call interfaces for these events.
    /// </summary>
    [Export(typeof(IAddLocalRepositoryViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AddLocalRepositoryViewModel : ReactiveObject, IAddLocalRepositoryViewModel
    {
        static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        readonly IWindows windows;
        readonly ISourceList sourceList;
        readonly IOperatingSystem operatingSystem;
        /// <summary>
        /// Resolved only inside SwitchToTheCreateTab, so the popup view model is not built until
        /// the user asks for the create tab.
        /// </summary>
        readonly Lazy<IAddOrCreatePopupViewModel> addOrCreatePopover;

        string fullPath;
        /// <summary>
        /// Setting this to null or empty resets both validators instead of validating; BrowsePath
        /// and Reset both write it.
        /// </summary>
        public string FullPath
        {
            get { return fullPath; }
            set { this.RaiseAndSetIfChanged(ref fullPath, value); }
        }

        /// <summary>
        /// Rejects paths longer than 200 characters, paths with invalid characters, and paths that
        /// are not rooted.
        /// </summary>
        ReactivePropertyValidator fullPathValidator;
        public ReactivePropertyValidator FullPathValidator
        {
            get { return fullPathValidator; }
            private set { this.RaiseAndSetIfChanged(ref fullPathValidator, value); }
        }

        /// <summary>
        /// Fed only paths that the FullPathValidator has accepted at least once, so a malformed
        /// path never triggers the disk and git checks.
        /// </summary>
        ReactivePropertyValidator isGitRepositoryValidator;
        public ReactivePropertyValidator IsGitRepositoryValidator
        {
            get { return isGitRepositoryValidator; }
            private set { this.RaiseAndSetIfChanged(ref isGitRepositoryValidator, value); }
        }

        // Browse to local path 
        public ReactiveCommand<Unit> BrowsePath { get; private set; }

        // Opens [Create] tab populated with current path 
        public ReactiveCommand<Unit> SwitchToCreateTab { get; private set; }

        // Add local repository (enabled only if validator succeeds) 
        public ReactiveCommand<Unit> Add { get; private set; }

        /// <summary>
        /// Reset the popover state back to its first view state
        /// </summary>
        public ReactiveCommand<Unit> Reset { get; private set; }


        [ImportingConstructor]
        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        public AddLocalRepositoryViewModel(
            IWindows windows,
            ISourceList sourceList,
            IOperatingSystem operatingSystem,
            Lazy<IAddOrCreatePopupViewModel> addOrCreatePopover)
        {
            Ensure.ArgumentNotNull(windows, "windows");
            Ensure.ArgumentNotNull(sourceList, "sourceList");
            Ensure.ArgumentNotNull(operatingSystem, "operatingSystem");
            Ensure.ArgumentNotNull(addOrCreatePopover, "addOrCreatePopover");

            this.windows = windows;
            this.sourceList = sourceList;
            this.operatingSystem = operatingSystem;
            this.addOrCreatePopover = addOrCreatePopover;

            // This whole block checks that the path exists, and that it does indeed contain a git
            // repository to add.
            var whenPathChanges = this.WhenAny(x => x.FullPath, x => x.Value)
                .Where(x => !string.IsNullOrEmpty(x))
                .DistinctUntilChanged(StringComparer.OrdinalIgnoreCase)
                .Replay(1)
                .RefCount();

            // The shared path stream skips empty values and repeats that differ only in case, so
            // "C:\Repo" followed by "c:\repo" emits once. Replay(1).RefCount lets both validators
            // share one subscription and still receive the latest path.
            FullPathValidator = ReactivePropertyValidator.ForObservable(whenPathChanges)
                .IfTrue(x => x.Length > 200, "Path too long")
                .IfContainsInvalidPathChars("Path contains invalid characters")
                .IfPathNotRooted("Please enter a valid path");

            var whenPathValidates = this.WhenAny(x => x.FullPathValidator.ValidationResult.IsValid, x => x.Value)
                .Where(isValid => isValid);

            // Yields the latest path each time either source fires, once a valid result has been
            // seen.
            var whenValidPathChanges = whenPathValidates
                .CombineLatest(whenPathChanges, (_, path) => path);

            // Checks existence first, then asks the source list whether the folder is a git
            // repository.
            IsGitRepositoryValidator = ReactivePropertyValidator.ForObservable(whenValidPathChanges)
                .DirectoryExists("This directory does not exist.")
                .IfFalse(sourceList.IsPathGitRepository,
                    "This directory does not appear to be a git repository.");

            // Reset the validators whenever the path is blanked.
            var whenBlanked = this.WhenAny(x => x.FullPath, x => x.Value)
                .Where(string.IsNullOrEmpty);

            // The two SelectMany steps reset the path validator first and then the repository
            // validator, so both clear when the field is emptied.
            whenBlanked.SelectMany(_ => FullPathValidator.ResetAsync())
                .SelectMany(_ => IsGitRepositoryValidator.ResetAsync())
                .Subscribe();

            // Reset the repository validation whenever the path validation error is displayed.
            this.WhenAny(x => x.FullPathValidator.ValidationResult.DisplayValidationError, x => x.Value)
                .Where(displayingError => displayingError)
                .SelectMany(x => IsGitRepositoryValidator.ResetAsync())
                .Subscribe();

            // Adding is allowed only when both validators succeed.
            var hasTriggered = this.WhenAny(
                x => x.FullPathValidator.ValidationResult.IsValid,
                x => x.IsGitRepositoryValidator.ValidationResult.IsValid,
                (x,y) => x.Value && y.Value);

            // Always true, so browsing is never disabled.
            var canAdd = Observable.Return(true);

            BrowsePath = ReactiveCommand.CreateAsyncObservable(canAdd, _ => OpenPathPicker());
            // Enabled by the combined validity of both validators.
            Add = ReactiveCommand.CreateAsyncObservable(hasTriggered, _ => AddLocalRepository());
            Add.ThrownExceptions.Subscribe(ex =>
            {
                // Critical exceptions are neither logged nor shown to the user.
                if (!ex.IsCriticalException())
                {
                    log.Error(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "Error adding local repository '{0}'",
                            FullPath),
                        ex);

                    // Shows the failure to the user with the path that was being added.
                    StandardUserErrors.ShowRepositoryAddFailure(ex, FullPath);
                }
            });
            SwitchToCreateTab = ReactiveCommand.CreateAsyncObservable(Observable.Return(true), _ => SwitchToTheCreateTab());
            // Failures here are only logged; nothing is shown to the user.
            SwitchToCreateTab.ThrownExceptions.Subscribe(ex =>
            {
                if (!ex.IsCriticalException())
                {
                    log.Error(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "Error switching to the create tab."),
                        ex);
                }
            });

            Reset = ReactiveCommand.CreateAsyncObservable(Observable.Return(true), _ => ResetState());
            Reset.ThrownExceptions.Subscribe(ex => {
                if (!ex.IsCriticalException())
                {
                    log.Error("Could not reset add local repository popover", ex);
                }
             });

        }

        IObservable<Unit> OpenPathPicker()
        {
            // Runs on the main thread scheduler because it opens a dialog and sets a bound
            // property.
            return Observable.Start(() => {
                var initialPath = FullPath;
                var result = windows.BrowseForDirectory(initialPath, "Find a repository to add");
                if (result.Success)
                {
                    // If the dialog succeeds without a selected path, the previous path is kept.
                    string path = result.SelectedPath ?? initialPath;
                    FullPath = path;
                }
            }, RxApp.MainThreadScheduler);
        }

        IObservable<Unit> AddLocalRepository()
        {
            // Deferred so FullPath is read when the command executes, not when the command is
            // created.
            return Observable.Defer(() => {
                string path = FullPath;
                return sourceList.AddRepository(path);
            });
        }

        IObservable<Unit> SwitchToTheCreateTab()
        {
            return Observable.Defer(() => {
                var addOrCreate = addOrCreatePopover.Value;
                var createRepoView = addOrCreate.CreateRepositoryViewModel;
                // The directory is taken from FullPath before the create view is reset, so the
                // current path carries over to the create tab.
                var directory = operatingSystem.GetDirectory(FullPath);
                // Resets the create view, drops the directory into it when the reset completes,
                // then shows the popover on the create tab. AsCompletion reduces the whole chain
                // to a completion signal.
                return Observable.Defer(() => addOrCreate.ResetCreateRepositoryViewCommand.ExecuteAsync())
                    .Do(
                        _ => { },
                        () => createRepoView.DropDirectory(directory))
                    .ContinueAfter(() => addOrCreate.ShowWithCreateTabCommand.ExecuteAsync())
                    .AsCompletion();
            });
        }

        IObservable<Unit> ResetState()
        {
            return Observable.Defer(() => {
                // Clearing the path also fires the blank-path subscription, which resets both
                // validators; the repository validator is reset again here so the command
                // completes only after that reset.
                FullPath = null;
                return IsGitRepositoryValidator.ResetAsync();
            });
        }
    }
}
