/*
 * Builds the context menu shown for the host's selected uncommitted file, with items to discard
 * changes, open the file or its folder, and add ignore rules. Each selection is wrapped once so
 * that item enabled states and the ignore-by-extension label follow the current file. The ignore
 * and discard actions call the git client, refresh or update the host's file list on the main
 * thread, then raise an undo user error. Choosing the retry recovery option reverts the change,
 * and failures become user error messages instead of errors on the returned observable.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.UI;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Xaml;
using RxApp = ReactiveUI.RxApp;

namespace GitHub.Models
{
    public class FilesContextMenu : SelectionCollectionHelper<MenuItem>
    {
        static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public const string DiscardChanges = "Discard changes";
        public const string OpenContainingFolder = "Open containing folder";
        public const string IgnoreFile = "Ignore file";
        public const string IgnoreFileExtensions = "Ignore all {0} files";
        public const string DefaultIgnoreByExtension = "Ignore by extension";
        public const string OpenFileInEditor = "Open file";

        private readonly IGitClient git;
        private readonly IFilesContextMenuHost host;
        private readonly IProcessStarter processManager;
        private readonly IUsageTracker usageTracker;

        public FilesContextMenu(IFilesContextMenuHost host,
            IGitClient git,
            IProcessStarter processManager,
            IUsageTracker usageTracker)
        {
            Ensure.ArgumentNotNull(host, "host");
            Ensure.ArgumentNotNull(git, "git");
            Ensure.ArgumentNotNull(processManager, "processManager");
            Ensure.ArgumentNotNull(usageTracker, "usageTracker");

            this.host = host;
            this.git = git;
            this.processManager = processManager;
            this.usageTracker = usageTracker;

            // Null selections are dropped, so after the selection is cleared the items keep the
            // enabled state of the last non-null file.
            var files = host.WhenAny(h => h.SelectedFile, x => x.Value)
                .WhereNotNull()
                .Select(file => new ExtendedFileInfo(file));

            // Open file is enabled only while the file exists on disk; discard and open containing
            // folder get no enable stream.
            var canModifyFile = files.Select(f => f.File.Exists);
            var canIgnoreFile = files.Select(f => f.CanIgnoreFile);
            var canIgnoreFileByExtension = files.Select(f => f.CanIgnoreFileByExtension);

            var discardChanges = MenuItem.Create(DiscardChanges, _ => Discard());

            var openFileInEditor = MenuItem.Create(OpenFileInEditor, canModifyFile,
                OpenFileInExternalEditor);

            var openContainingFolder = MenuItem.Create(OpenContainingFolder, OpenFolder);

            var ignoreFile = MenuItem.Create(IgnoreFile, canIgnoreFile,
                _ => Ignore());

            // Zip pairs the nth file with the nth flag, and both come from the same selection. For
            // example, an ignorable file with extension ".cs" gives "Ignore all .cs files", while
            // a file that cannot be ignored by extension gives the fixed default label.
            var ignoreExtension = files
                .Zip(canIgnoreFileByExtension, (file, ignoreItem) => new { Extension = file != null ? file.File.Extension : "", Enabled = ignoreItem })
                .Select(x => x.Enabled ? string.Format(CultureInfo.InvariantCulture, IgnoreFileExtensions, x.Extension) : DefaultIgnoreByExtension);

            var ignoreExtensionMenuItem = MenuItem.Create(ignoreExtension, canIgnoreFileByExtension,
                _ => IgnoreExtension());

            AddRange(new[] { 
                discardChanges,
                openFileInEditor, openContainingFolder,
                ignoreFile, ignoreExtensionMenuItem });
        }

        /// <summary>
        /// Adds the selected file's relative path as the ignore spec; with no selection it returns
        /// one Unit and does nothing.
        /// </summary>
        public IObservable<Unit> Ignore()
        {
            var selectedFile = host.SelectedFile;
            if (selectedFile != null)
            {
                var ignoreSpec = selectedFile.RelativePath;
                return AddIgnoreSpec(selectedFile, ignoreSpec);
            }

            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> IgnoreExtension()
        {
            var selectedFile = host.SelectedFile;
            if (selectedFile != null)
            {
                // The extension is prefixed with a wildcard, so an extension of ".log" gives the
                // spec "*.log".
                var ignoreSpec = String.Format(CultureInfo.InvariantCulture, "*{0}", selectedFile.Extension);
                return AddIgnoreSpec(selectedFile, ignoreSpec);
            }

            return Observable.Return(Unit.Default);
        }

        /// <summary>
        /// Runs AddIgnore, refreshes the host on the main thread, then throws the undo error and
        /// waits for the user's choice. Any exception along the way is shown as IgnoreFileFailed
        /// and turned into a Unit. PublishLast().RefCount() runs the work once for all subscribers
        /// and replays the last value.
        /// </summary>
        IObservable<Unit> AddIgnoreSpec(IUncommittedFileViewModel file, string ignoreSpec)
        {
            var undoError = new UndoUserError(String.Format(CultureInfo.CurrentCulture,
                "Added ignore for '{0}'", ignoreSpec));

            return git.AddIgnore(file.Repository, ignoreSpec)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(_ => host.RefreshFiles())
                .SelectMany(_ => undoError.Throw().Select(y => new { Result = y }))
                .SelectMany(x =>
                {
                    // RetryOperation is the undo choice here: it removes the same spec that was
                    // just added.
                    if (x.Result == RecoveryOptionResult.RetryOperation)
                    {
                        Action func = () =>
                        {
                            // Wait blocks until the removal finishes, so the following refresh
                            // sees the ignore file already restored.
                            git.RemoveIgnore(file.Repository, ignoreSpec).Wait();
                            host.RefreshFiles();
                        };

                        return Observable.Start(func, RxApp.MainThreadScheduler);
                    }
                    return Observable.Return(Unit.Default, RxApp.MainThreadScheduler);
                })
                .Catch<Unit, Exception>(ex =>
                {
                    StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.IgnoreFileFailed, file.RelativePath);
                    return Observable.Return(Unit.Default);
                })
                .PublishLast().RefCount();
        }


        public IObservable<Unit> Discard()
        {
            var selectedFile = host.SelectedFile;
            if (selectedFile == null)
            {
                return Observable.Return(Unit.Default);
            }

            // Only exceptions thrown while building the pipeline land here; errors raised later
            // are handled inside the overload. Empty completes without a value, unlike the Unit
            // returned when nothing is selected.
            try
            {
                return Discard(selectedFile);
            }
            catch (Exception ex)
            {
                log.Error("Failed discarding changes", ex);
                StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.DiscardFileChangesFailed, "-");
                return Observable.Empty<Unit>();
            }
        }

        /// <summary>
        /// The backup is taken before discarding, and its value is passed through so the undo path
        /// can restore it. Removing the file from the host list is enough in general, but
        /// discarding a .gitignore can change which other files are listed, so the host is
        /// refreshed as well.
        /// </summary>
        private IObservable<Unit> Discard(IUncommittedFileViewModel file)
        {
            var undoError = new UndoUserError(string.Format(CultureInfo.CurrentCulture, "Discarded changes for '{0}'", file.Name));

            return file
                .CreateBackup()
                .SelectMany(x => git.DiscardChanges(file.Repository, file.Model)
                    .Select(_ => x))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(_ =>
                {
                    host.RemoveFile(file);
                    if (IsGitIgnore(file))
                    {
                        host.RefreshFiles();
                    }
                })
                .Do(
                    x => undoError.Throw()
                        .Select(y => new { Backup = x, Result = y })
                        .SelectMany(r =>
                        {
                            // Undo reapplies the backup and puts the file back in the host's list.
                            // That path returns before DestroyBackup, so a backup is destroyed
                            // only when undo is not chosen.
                            if (r.Result == RecoveryOptionResult.RetryOperation)
                            {
                                return file.ApplyBackup(r.Backup).ObserveOn(RxApp.MainThreadScheduler)
                                    .Do(_ =>
                                    {
                                        host.AddFile(file);
                                        if (IsGitIgnore(file))
                                        {
                                            host.RefreshFiles();
                                        }
                                    });
                            }
                            file.DestroyBackup(r.Backup);
                            return Observable.Return(Unit.Default, RxApp.MainThreadScheduler);
                        })
                        .Catch<Unit, Exception>(ex =>
                        {
                            // Errors from reapplying or destroying the backup are reported as
                            // RefreshFailed and do not reach the outer Catch.
                            StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.RefreshFailed);
                            return Observable.Return(Unit.Default);
                        })
                        .Subscribe())
                .AsCompletion()
                .Catch<Unit, Exception>(ex =>
                {
                    // Failures of the backup or the discard itself are reported with the file's
                    // full path.
                    StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.DiscardFileChangesFailed, file.FullPath);
                    return Observable.Return(Unit.Default);
                })
                .PublishLast().RefCount();
        }

        /// <summary>
        /// Compares the view model's Extension with ".gitignore", ignoring case.
        /// </summary>
        private static bool IsGitIgnore(IFileViewModel viewModel)
        {
            return String.Equals(viewModel.Extension, ".gitignore", StringComparison.OrdinalIgnoreCase);
        }

        void OpenFolder()
        {
            var file = host.SelectedFile;
            if (file == null)
            {
                return;
            }

            // The arguments come from the file view model and are logged before explorer.exe is
            // started with them.
            var argument = file.GetOpenFolderArguments();
            log.Info(CultureInfo.InvariantCulture, "explorer.exe {0}", argument);
            processManager.Start("explorer.exe", argument);
        }

        void OpenFileInExternalEditor()
        {
            var file = host.SelectedFile;
            if (file == null)
            {
                return;
            }

            // The usage count goes up before the editor launch is attempted.
            usageTracker.IncrementOpenInEditorCount();
            processManager.OpenToEdit(file.FullPath);
        }

        /// <summary>
        /// Holds the ignore rules worked out once per selected file when that file is wrapped.
        /// </summary>
        private class ExtendedFileInfo
        {
            public ExtendedFileInfo(IUncommittedFileViewModel file)
            {
                File = file;

                // A null FullPath becomes empty, and GetFileName of an empty string is empty, so
                // every name check and hasExtension come out false.
                var filePath = file.FullPath ?? "";
                var fileName = Path.GetFileName(filePath);

                var isDotGitIgnore = fileName.Equals(".gitignore", StringComparison.OrdinalIgnoreCase);
                var isDotGitModules = fileName.Equals(".gitmodules", StringComparison.OrdinalIgnoreCase);
                var isDotGitAttributes = fileName.Equals(".gitattributes", StringComparison.OrdinalIgnoreCase);
                var hasExtension = !Path.GetExtension(filePath).IsNullOrEmpty();
                // A file missing on disk, such as a deleted one, counts as remote and cannot be
                // ignored.
                var isRemote = !file.Exists;

                // The repository's own .gitignore, .gitmodules and .gitattributes files can never
                // be ignored.
                CanIgnoreFile = true
                    && !isDotGitIgnore
                    && !isDotGitModules
                    && !isDotGitAttributes
                    && !isRemote;

                // A file with no extension, such as "Makefile", can be ignored by name but not by
                // extension.
                CanIgnoreFileByExtension = CanIgnoreFile
                    && hasExtension;
            }

            public IFileViewModel File { get; private set; }
            public bool CanIgnoreFile { get; private set; }
            public bool CanIgnoreFileByExtension { get; private set; }

        }
    }
}
