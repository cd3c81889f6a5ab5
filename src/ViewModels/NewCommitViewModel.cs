/*
 * View model for preparing a new commit. It keeps a list of uncommitted files, sorted by path,
 * that is loaded from the working directory, and it tracks which files are checked for inclusion.
 * It builds the commit message from a title and a description and runs the commit command.
 * Reactive bindings set up in the constructor derive the counts, the message, the selection text
 * and whether a commit is allowed; the subscriptions that react to file and checkbox changes exist
 * only while the view model is activated. Refresh requests go through a shared provider that calls
 * RefreshWorkingDirectoryImpl, which loads the files and passes them to LoadFinished to merge into
 * the existing list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using GitHub.Models;
using GitHub.Extensions;
using GitHub.Extensions.Reactive;
using ReactiveUI;
using GitHub.UI;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.Services;
using NLog;
using ReactiveUI.Xaml;
using Splat;
using System.Windows.Threading;

namespace GitHub.ViewModels
{
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class NewCommitViewModel : ReactiveObject, INewCommitViewModel, IFilesContextMenuHost, ReactiveUI.IEnableLogger, ICommitIdentity, ISupportsActivation
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by all instances: each call to RefreshWorkingDirectory goes through Get(this),
        /// and the provider builds the actual work from that instance's
        /// RefreshWorkingDirectoryImpl.
        /// </summary>
        static readonly SerializedObservableProvider<NewCommitViewModel, Unit> refreshWorkingDirectoryProvider
            = new SerializedObservableProvider<NewCommitViewModel, Unit>(newCommit => newCommit.RefreshWorkingDirectoryImpl());

        readonly ICommitCreator commitCreator;
        readonly static ProcessStarter processManager = new ProcessStarter();
        /// <summary>
        /// Name of the IncludeInCommit property, used to filter item-change notifications so that
        /// only checkbox changes trigger a recount.
        /// </summary>
        readonly static string includeInCommitPropertyName = ReactiveUI.Reflection.SimpleExpressionToPropertyName<IUncommittedFileViewModel, bool?>(x => x.IncludeInCommit);
        /// <summary>
        /// Orders files by relative path using ordinal, case-insensitive comparison, so "README.md"
        /// and "readme.md" count as the same entry. Files.Items must stay sorted by this comparer,
        /// because AddOrUpdateFile and LoadFinished locate entries with BinarySearch.
        /// </summary>
        readonly static IComparer<IFileViewModel> fileListComparer = ReactiveUI.OrderedComparer<IFileViewModel>.OrderBy(x => x.RelativePath, StringComparer.OrdinalIgnoreCase);
        readonly ObservableAsPropertyHelper<bool> canCreateCommit;
        readonly ObservableAsPropertyHelper<string> message;
        readonly ObservableAsPropertyHelper<string> selectedFileCountText;
        readonly ObservableAsPropertyHelper<string> currentBranchName;
        readonly ObservableAsPropertyHelper<IUncommittedFileViewModel> selectedFile;
        readonly IGitClient gitClient;
        /// <summary>
        /// Three-state value: true means every file is checked, false means none, and null means a
        /// mix.
        /// </summary>
        bool? selectAll = true;
        /// <summary>
        /// Starts true so that NoChangesFound stays false until the first load has finished.
        /// </summary>
        bool isLoadingChanges = true;
        string messageDescription;
        string messageTitle;
        int selectedFileCount;
        readonly ObservableAsPropertyHelper<bool> isCommitting;
        readonly ObservableAsPropertyHelper<int> modifiedFilesCount;
        readonly ObservableAsPropertyHelper<bool> noChangesFound;
        public ViewModelActivator Activator
        {
            get;
            private set;
        }
        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        public NewCommitViewModel(IRepositoryViewModel repository,
            IAutoCompleteAdvisor autoCompleteAdvisor,
            ICommitCreator commitCreator, IGitClient gitClient, IUsageTracker usageTracker)
        {
            Ensure.ArgumentNotNull(repository, "repository");
            Ensure.ArgumentNotNull(autoCompleteAdvisor, "autoCompleteAdvisor");
            Ensure.ArgumentNotNull(commitCreator, "commitCreator");
            Ensure.ArgumentNotNull(gitClient, "gitClient");

            this.commitCreator = commitCreator;
            this.gitClient = gitClient;
            Activator = new ViewModelActivator();
            RepositoryViewModel = repository;

            AutoCompleteAdvisor = autoCompleteAdvisor;
            Files = new UncommittedFileCollection();
            ContextMenu = new FilesContextMenu(this, repository.GitClient, processManager, usageTracker);
            HeaderContextMenu = new FilesHeaderContextMenu(this, repository.GitClient);

            var whenAnyFileCount = this.WhenAny(x => x.Files.Items.Count, x => x.Value);
            modifiedFilesCount = whenAnyFileCount.ToProperty(this, x => x.ModifiedFilesCount);
            // True only when the list is empty and no load is in progress, so an empty list during
            // loading does not report "no changes".
            noChangesFound = this.WhenAny(
                x => x.ModifiedFilesCount,
                x => x.IsLoadingChanges,
                (count, isLoading) => count.Value == 0 && !isLoading.Value
                ).ToProperty(this, x => x.NoChangesFound, initialValue: false);

            selectedFile = this
                .WhenAny(x => x.Files.SelectedItem, x => x.Value)
                .ToProperty(this, x => x.SelectedFile);

            // For example, 1 gives "1 file to be committed", while 0 or 3 give "0 files to be
            // committed" or "3 files to be committed".
            selectedFileCountText = this.WhenAny(
                x => x.SelectedFileCount,
                x => String.Format(CultureInfo.InvariantCulture, "{0} file{1} to be committed", x.Value, x.Value == 1 ? "" : "s"))
                .ToProperty(this, x => x.SelectedFileCountText);

            message = this.WhenAny(
                x => x.MessageTitle,
                x => x.MessageDescription,
                (title, desc) => FormatMessage(title.Value, desc.Value)
                ).ToProperty(this, x => x.Message);

            // A commit is allowed only when the repository is not busy, the title has
            // non-whitespace text and at least one file is selected. The same stream gates the
            // CreateCommit command and feeds CanCreateCommit.
            var whenCanCreateCommit = this.WhenAny(
                x => x.RepositoryViewModel.IsBusy,
                x => x.MessageTitle,
                x => x.SelectedFileCount,
                (busy, msg, count) => !busy.Value && !String.IsNullOrWhiteSpace(msg.Value) && count.Value > 0);

            OpenInExplorer = ReactiveCommand.CreateAsyncObservable(_ =>
            {
                RepositoryViewModel.Model.OpenInExplorer();
                return Observable.Return(Unit.Default);
            });

            CreateCommit = ReactiveCommand.CreateAsyncObservable(whenCanCreateCommit, x => CreateCommitImpl());
            // Failures whose message points to a missing or malformed user name or email raise an
            // error that directs the user to the options; every other failure raises an error that
            // directs the user to a shell.
            CreateCommit.ThrownExceptions.Subscribe(ex =>
            {
                // The first three checks are case-sensitive ordinal matches; the last one ignores
                // case.
                if (ex.Message.Contains("*** Please tell me who you are.", StringComparison.Ordinal) ||
                    ex.Message.Contains("Configuration value 'user.name", StringComparison.Ordinal) ||
                    ex.Message.Contains("Configuration value 'user.email", StringComparison.Ordinal) ||
                    ex.Message.Contains("Failed to parse signature - Neither `name` nor `email` should contain angle brackets chars.", StringComparison.OrdinalIgnoreCase))
                {
                    ex.ShowUserErrorThatRequiresOpeningOptionsToFix(ErrorType.CommitCreateFailed);
                }
                else
                {
                    ex.ShowUserErrorThatRequiresOpeningShellToDebug(ErrorType.CommitCreateFailed, RepositoryViewModel.Model);
                }
            });

            isCommitting = CreateCommit.IsExecuting.ToProperty(this, x => x.IsCommitting);
            canCreateCommit = whenCanCreateCommit.ToProperty(this, x => x.CanCreateCommit);

            // CurrentBranchName starts as "master" until the current branch name is reported
            currentBranchName = this.WhenAny(
                x => x.RepositoryViewModel.Branches.CurrentBranch.Name,
                x => x.Value)
                .StartWith("master")
                .ToProperty(this, x => x.CurrentBranchName);

            // Everything registered through d is disposed on deactivation, so these reactions run
            // only while the view is active.
            this.WhenActivated(d =>
            {
                // Any change in the number of files recomputes the selected count and the
                // SelectAll state.
                d(whenAnyFileCount.Subscribe(a => RefreshWorkingDirectoryState()));

                // refresh numbers when checkboxes change
                d(this.WhenAnyObservable(x => x.Files.Items.ItemChanged)
                    .Where(x => x.PropertyName == includeInCommitPropertyName)
                    .Subscribe(a => RefreshSelectedCount()));

                // refresh checkboxes when "Select All" setting changes
                d(this.WhenAny(x => x.SelectAll, x => x.Value)
                    .Where(x => x.HasValue)
                    .Subscribe(x =>
                        Files.Items.ForEach(file => file.IncludeInCommit = x.GetValueOrDefault())));
            });
        }

        public IRepositoryModel Repository { get { return RepositoryViewModel.Model; } }
        public UncommittedFileCollection Files { get; private set; }
        public bool CanCreateCommit { get { return canCreateCommit.Value; } }
        public FilesContextMenu ContextMenu { get; private set; }
        public FilesHeaderContextMenu HeaderContextMenu { get; private set; }
        public bool IsCommitting { get { return isCommitting.Value; } }
        public bool IsLoadingChanges
        {
            get { return isLoadingChanges; }
            set { this.RaiseAndSetIfChanged(ref isLoadingChanges, value); }
        }

        public string Message { get { return message.Value; } }
        public string MessageDescription {
            get { return messageDescription; }
            set { this.RaiseAndSetIfChanged(ref messageDescription, value); }
        }
        public string MessageTitle {
            get { return messageTitle; }
            set { this.RaiseAndSetIfChanged(ref messageTitle, value); }
        }
        public IAutoCompleteAdvisor AutoCompleteAdvisor { get; private set; }

        public IRepositoryViewModel RepositoryViewModel { get; private set; }
        public ReactiveCommand<ICommitViewModel> CreateCommit { get; private set; }
        public ReactiveCommand<Unit> OpenInExplorer { get; private set; }
        public bool? SelectAll { get { return selectAll; } set { this.RaiseAndSetIfChanged(ref selectAll, value); } }
        public int ModifiedFilesCount { get { return modifiedFilesCount.Value; } }
        public int SelectedFileCount { get { return selectedFileCount; } set { this.RaiseAndSetIfChanged(ref selectedFileCount, value); } }
        public string SelectedFileCountText { get { return selectedFileCountText.Value; } }
        public string CurrentBranchName { get { return currentBranchName.Value; } }
        public IReadOnlyList<IUncommittedFileViewModel> ChangedFiles { get { return Files.Items; } }
        /// <summary>
        /// The null check covers reads that happen before the helper field is assigned in the
        /// constructor.
        /// </summary>
        public IUncommittedFileViewModel SelectedFile { get { return selectedFile == null ? null : selectedFile.Value; } }

        public IObservable<ICommitViewModel> CreateCommitImpl()
        {
            // The commit contents and the selected files are captured when this method is called,
            // before Defer, not when the result is subscribed.
            var newCommit = new CommitToCreate(Repository, Message, Files.GetFilesSelectedForCommit());

            // The prompt is built now, because MessageTitle is cleared after the commit succeeds.
            var prompt = String.Format(CultureInfo.CurrentCulture, "Created commit: '{0}'", MessageTitle);

            // Defer delays commitCreator.CreateCommit until subscription. The callback passed to
            // it removes the included files on the main thread; when it is invoked is up to the
            // commit creator.
            return Observable.Defer(() => commitCreator.CreateCommit(Repository, newCommit,
                    () => Observable.Start(() =>
                        {
                            // Only files whose IncludeInCommit is true are removed; partially
                            // included files (null) stay in the list.
                            var removeItems = Files.Items.Where(p => p.IncludeInCommit == true && p.IncludeInCommit != null).ToList();
                            Files.Items.RemoveAll(removeItems);
                            return Unit.Default;
                        },
                        RxApp.MainThreadScheduler)
                    ).DebugAssert(commit => commit != null, "Commit returned from CreateCommit should not be null.")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(_ =>
                {
                    // Clearing both parts empties Message through its binding, which also disables
                    // CreateCommit until a new title is typed.
                    MessageTitle = MessageDescription = String.Empty;
                    RefreshWorkingDirectoryState();
                })
                .Do(commit =>
                {
                    // Shows an undo prompt. Only the RetryOperation answer resets to the commit's
                    // model, refreshes HEAD and then refreshes the working directory. This chain
                    // is subscribed separately and is not part of the returned observable.
                    UserError
                        .Throw(new UndoUserError(prompt))
                        .Where(r => r == RecoveryOptionResult.RetryOperation)
                        .SelectMany(x => RepositoryViewModel.GitClient.ResetToCommit(Repository, commit.Model, true))
                        .SelectMany(x => RepositoryViewModel.RefreshHead())
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Do(_ => RefreshWorkingDirectoryState())
                        .SelectMany(x => RefreshWorkingDirectory())
                        .Subscribe();
                }));
        }

        /// <summary>
        /// Adds a file to the list of Changed Files.
        /// </summary>
        public void AddFile(IUncommittedFileViewModel file)
        {
            AddOrUpdateFile(file);
        }
        void AddOrUpdateFile(IUncommittedFileViewModel file)
        {
            // When no match is found, BinarySearch returns the bitwise complement of the insertion
            // point. For example, adding b.cs to [a.cs, c.cs] returns -2, and ~(-2) = 1 places it
            // between them. When a match is found, the existing view model stays in the list and
            // only its model is updated.
            int index = Files.Items.BinarySearch(file, fileListComparer);
            if (index < 0)
            {
                // Insert the item if its new
                Files.Items.Insert(~index, file);
            }
            else
            {
                // Otherwise, update the existing item with the new model
                Files.Items[index].Update(file.Model);
            }
        }

        /// <summary>
        /// Removes a file from the list of Changed Files.
        /// </summary>
        public void RemoveFile(IUncommittedFileViewModel file)
        {
            Files.Items.Remove(file);
        }

        /// <summary>
        /// Calls RefreshWorkingDirectory().
        /// </summary>
        public IObservable<Unit> RefreshFiles()
        {
            return RefreshWorkingDirectory();
        }

        /// <summary>
        /// Null parts become empty. For title "Fix" and description "Details", the result is "Fix",
        /// two newlines, then "Details" wrapped at 72 columns. When the description is blank or
        /// whitespace, only the trimmed title is returned; the title is not trimmed when a
        /// description is present.
        /// </summary>
        public static string FormatMessage(string title, string description)
        {
            title = title ?? String.Empty;
            description = description ?? String.Empty;
            if (!String.IsNullOrWhiteSpace(description))
            {
                return String.Format(CultureInfo.InvariantCulture, "{0}{1}{1}{2}", title, Environment.NewLine, description.Wrap(72));
            }
            return title.Trim();
        }

        public bool NoChangesFound { get { return noChangesFound.Value; } }

        /// <summary>
        /// There are three paths: an empty load clears the list, a first load into an empty list
        /// replaces it wholesale, and otherwise the existing list is merged in place. Every path
        /// ends with a recount on completion and IsLoadingChanges reset to false.
        /// </summary>
        public IObservable<Unit> LoadFinished(List<IUncommittedFileViewModel> newFiles)
        {
            Ensure.ArgumentNotNull(newFiles, "newFiles");
            return Observable.Defer(() =>
            {
                Profiler.Write("Refreshing uncommitted changes");

                if (newFiles.Count == 0)
                {
                    // there are no uncommitted changes
                    Files.Items.Clear();
                    return Observable.Return(Unit.Default);
                }

                // If there are no files yet, just replace the whole collection.
                // The exhaustive search is below.
                if (Files.Items.Count == 0)
                {
                    Files.SetCollection(newFiles);
                    return Observable.Return(Unit.Default);
                }

                // Update the existing collection in place rather than replacing it.

                // Set of all new relative paths.
                var newFilePaths = new HashSet<string>(
                    newFiles.Select(x => x.RelativePath), StringComparer.OrdinalIgnoreCase);

                // Outside unit tests, each removal and insertion is scheduled as its own
                // dispatcher callback at ContextIdle priority, which spreads large merges across
                // idle time on the UI thread.
                var scheduler = ModeDetector.InUnitTestRunner()
                    ? RxApp.MainThreadScheduler
                    : new DispatcherScheduler(Dispatcher.CurrentDispatcher, DispatcherPriority.ContextIdle);

                // Remove any obsolete old items.
                var removeOldFiles = Observable.Defer(() => Files.Items
                        .Where(x => !newFilePaths.Contains(x.RelativePath))
                        .ToList()
                        .ToObservable(scheduler))
                    .Do(x =>
                    {
                        var index = Files.Items.BinarySearch(x, fileListComparer);
                        Files.Items.RemoveAt(index);
                    });

                // Add all new items.
                var addOrUpdateFiles = Observable.Defer(() => newFiles.ToObservable(scheduler))
                    .Do(AddOrUpdateFile)
                    .AsCompletion();

                // Only the merge path sets this to true; Finally resets it to false on completion,
                // error or disposal.
                IsLoadingChanges = true;
                // Additions and updates start only after every obsolete file has been removed.
                return removeOldFiles.ContinueAfter(() => addOrUpdateFiles);
            })
            .Do(_ => { }, RefreshWorkingDirectoryState)
            .Finally(() => IsLoadingChanges = false)
            .AsCompletion();
        }

        public void OnAllOpened()
        {
            // Clears the selected file.
            Files.SelectedItem = null;
        }

        public IObservable<Unit> RefreshWorkingDirectory()
        {
            return refreshWorkingDirectoryProvider.Get(this);
        }

        IObservable<Unit> RefreshWorkingDirectoryImpl()
        {
            // No files are loaded while the repository is still being cloned; the method completes
            // immediately.
            if (Repository.IsCloning)
            {
                log.Info("repository is being cloned, no need to refresh the working directory");
                return Observable.Return(Unit.Default);
            }

            // Starts as an empty disposable so that the Dispose at the end does nothing if no file
            // list ever arrives. Once the files are loaded, it is replaced by a stopwatch that
            // times the list rendering up to completion.
            var renderDiff = Disposable.Empty;
            return gitClient.LoadFilesInWorkingDirectory(Repository)
                .Benchmark(log, "load files for " + Repository.LocalWorkingDirectory)
                .Do(_ => renderDiff = log.StartStopwatch("render file list for " + Repository.LocalWorkingDirectory))
                .ObserveOn(RxApp.MainThreadScheduler)
                .SelectMany(files => LoadFinished(files))
                .CatchMissingRepositoryAndThrowUserError()
                .Catch<Unit, Exception>(e =>
                    e.ShowUserErrorThatRequiresOpeningShellToDebug(ErrorType.LoadingWorkingDirectoryFailed, Repository)
                        .AsCompletion())
                .Do(_ => { }, () => renderDiff.Dispose());
        }

        public IObservable<Unit> DiscardFiles(IEnumerable<ICommittedFileViewModel> items)
        {
            Ensure.ArgumentNotNull(items, "items");

            return items.ToObservable()
                .Select(file =>
                {
                    // Matches by exact, case-sensitive path. Files not in the uncommitted list are
                    // skipped, and a matching file is selected before ContextMenu.Discard is
                    // called.
                    var file2 = Files.Items.FirstOrDefaultSafe(f => f.RelativePath == file.RelativePath);
                    if (file2 == null)
                        return Observable.Return(Unit.Default);
                    Files.SelectedItem = file2;
                    return ContextMenu.Discard();
                })
                .AsCompletion();
        }

        void RefreshWorkingDirectoryState()
        {
            RefreshSelectedCount();
        }

        void RefreshSelectedCount()
        {
            // When any file is partially included (null), partial files count as selected and
            // SelectAll becomes null.
            if (Files.Items.Any(x => x.IncludeInCommit == null))
            {
                SelectedFileCount = Files.Items.Count(x => x.IncludeInCommit ?? true);
                SelectAll = null;
            }
            else
            {
                // Otherwise only checked files count. For example, with 3 files and 2 checked, the
                // count is 2 and SelectAll is null. An empty list gives 0 == 0, so SelectAll
                // becomes true.
                SelectedFileCount = Files.Items.Count(x => x.IncludeInCommit ?? false);

                SelectAll = SelectedFileCount == Files.Items.Count ? (bool?)(true) : SelectedFileCount == 0 ? (bool?)(false) : null;
            }
        }

        /// <summary>
        /// ParentCount is fixed at 1 and Sha always returns null for this commit, which does not
        /// exist yet.
        /// </summary>
        public int ParentCount
        {
            get
            {
                return 1;
            }
        }

        public Sha Sha
        {
            get { return null; }
        }

        /// <summary>
        /// Text shown in the debugger, as requested by the DebuggerDisplay attribute on the class.
        /// </summary>
        internal string DebuggerDisplay { get { return String.Format(CultureInfo.InvariantCulture, "CommitToCreate - Files: {0}: Message: {1}", Files.Items.Count, Message); } }
    }
}
