/*
 * Wraps one uncommitted file for display and staging. Update copies the file model into path, name
 * and change-type properties. Subscriptions set up in the constructor keep a diff view model and
 * the tri-state IncludeInCommit flag in step: the text diff's RecalculateInclude feeds
 * IncludeInCommit, and any true or false value is pushed back into every line of the diff.
 * CreateBackup returns a string that ApplyBackup and DestroyBackup take back, either a temp file
 * path or the delete marker plus FullPath.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.RepositoryConnections;
using ReactiveUI;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace GitHub.ViewModels
{
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class UncommittedFileViewModel : ReactiveObject, IUncommittedFileViewModel
    {
        /// <summary>
        /// Prefix for a backup of a file that did not exist. ApplyBackup deletes FullPath for it,
        /// and DestroyBackup skips it because no temp file was written.
        /// </summary>
        const string deleteToken = "____DELETE___: ";
        string oldRelativePath;

        readonly ObservableAsPropertyHelper<bool> isLoading;
        IDiffViewModel diffViewModel;
        string relativePathWindows;
        UncommittedFile model;
        string changeType;
        bool? includeInCommit;
        string relativePath;

        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        public UncommittedFileViewModel(
            IRepositoryModel repository,
            UncommittedFile model,
            IDiffViewModelFactory selector)
        {
            Ensure.ArgumentNotNull(model, "model");
            Ensure.ArgumentNotNull(selector, "selector");

            Model = model;
            // Repository must be set before Update, which reads Repository.LocalWorkingDirectory.
            // A null repository makes Update throw outside its catch blocks.
            Repository = repository;
            Update(model);

            LoadDiff = ReactiveCommand.CreateAsyncObservable(
                _ => selector.CreateOrUpdateViewModel(Model, DiffViewModel));

            LoadDiff.Subscribe(x => DiffViewModel = x);

            isLoading = LoadDiff.IsExecuting
                                .ToProperty(this, x => x.IsLoading, false);

            // WhenAny emits the current Model at once and again after each Update. While
            // DiffViewModel is null nothing loads, so a file whose diff was never opened stays
            // unloaded when it is refreshed.
            this.WhenAny(x => x.Model, x => x.Value)
                .Select(_ => DiffViewModel != null ? LoadDiff.ExecuteAsync() : Observable.Empty<IDiffViewModel>())
                .SelectMany(x => x)
                .Subscribe(x => DiffViewModel = x);

            // Switch drops the old diff's RecalculateInclude when DiffViewModel is replaced, so
            // only the current text diff sets IncludeInCommit.
            this.WhenAny(x => x.DiffViewModel, x => x.Value as IUncommittedTextDiffViewModel)
                .Select(x => x == null ? Observable.Empty<bool?>() : x.RecalculateInclude)
                .Switch()
                .Subscribe(x => IncludeInCommit = x);

            // Fires both when the flag changes and when a new diff arrives. Null (a mixed
            // selection) is filtered out, so per-line choices are never overwritten.
            this.WhenAny(
                    x => x.IncludeInCommit,
                    x => x.DiffViewModel,
                    (include, diff) => new { DiffViewModel = diff.Value as IUncommittedTextDiffViewModel, Include = include.Value })
                .Where(x => x.DiffViewModel != null && x.Include.HasValue)
                .Subscribe(x => x.DiffViewModel.UpdateAllLines(x.Include.Value));

            // Set after the subscriptions, so conflicted files start excluded and all others
            // included. The diff is still null here, so this only seeds the value the next loaded
            // text diff receives.
            IncludeInCommit = ChangeType != "conflict";
        }

        public string Name { get; set; }
        public string Extension { get; private set; }
        public bool Exists { get; private set; }

        public IRepositoryModel Repository { get; private set; }
        public UncommittedFile Model
        {
            get { return model; }
            private set { this.RaiseAndSetIfChanged(ref model, value); }
        }

        public ReactiveCommand<IDiffViewModel> LoadDiff { get; private set; }

        /// <summary>
        /// Keeps a partially selected diff so its per-line choices survive. An all-in or all-out
        /// text diff is fully described by IncludeInCommit.
        /// </summary>
        public void LostFocus()
        {
            // Collapse selection state on unselect.
            var textVM = DiffViewModel as IUncommittedTextDiffViewModel;
            if (textVM != null && !textVM.IsPartiallySelected)
            {
                DiffViewModel = new CollapsedDiffViewModel(Model);
            }
        }

        public string OldRelativePath
        {
            get { return oldRelativePath; }
            private set { this.RaiseAndSetIfChanged(ref oldRelativePath, value); }
        }

        public IDiffViewModel DiffViewModel
        {
            get { return diffViewModel; }
            set { this.RaiseAndSetIfChanged(ref diffViewModel, value); }
        }

        public string RelativePathWindows
        {
            get { return relativePathWindows; }
            private set { this.RaiseAndSetIfChanged(ref relativePathWindows, value); }
        }

        public string FullPath { get; set; }

        public string ChangeType
        {
            get { return changeType; }
            private set
            {
                this.RaiseAndSetIfChanged(ref changeType, value);
            }
        }

        public bool ShowChangeType { get { return !string.IsNullOrEmpty(ChangeType); } }

        public string RelativeDirectory { get; set; }

        /// <summary>
        /// A null or empty directory, as for a file at the repository root, gives an empty string
        /// rather than a lone separator.
        /// </summary>
        public string DirectoryWithTrailingSlash
        {
            get
            {
                return !RelativeDirectory.IsNullOrEmpty() ?
                    RelativeDirectory.EnsureEndsWith(Path.DirectorySeparatorChar) :
                    string.Empty;
            }
        }

        public bool? IncludeInCommit
        {
            get { return includeInCommit; }
            set { this.RaiseAndSetIfChanged(ref includeInCommit, value); }
        }

        public string RelativePath
        {
            get { return relativePath; }
            private set { this.RaiseAndSetIfChanged(ref relativePath, value); }
        }

        public bool IsUntracked { get; set; }

        public bool IsSelected
        {
            get;
            set;
        }

        public bool IsLoading { get { return isLoading.Value; } }

        /// <summary>
        /// A deleted file cannot be selected, so its containing directory is returned instead.
        /// </summary>
        public string GetOpenFolderArguments()
        {
            if (ChangeType == "deleted")
            {
                return Path.GetDirectoryName(FullPath);
            }

            return string.Format(CultureInfo.InvariantCulture, "/select,{0}", FullPath.DoubleQuoteSafely());
        }

        /// <summary>
        /// Defer makes each Retry attempt run the copy again; a bare Observable.Start runs once and
        /// would replay the same error. Retry(3) subscribes at most three times.
        /// </summary>
        public IObservable<string> CreateBackup()
        {
            return Observable.Defer(() => Observable.Start(() =>
            {
                var backupPath = Path.Combine(Path.GetTempPath(), Path.GetTempFileName());
                var fileInfo = new FileInfo(FullPath);

                if (!fileInfo.Exists)
                {
                    return deleteToken + FullPath;
                }

                fileInfo.CopyTo(backupPath, true);

                return backupPath;
            }, RxApp.TaskpoolScheduler)).Retry(3);
        }

        public void DestroyBackup(string backupPath)
        {
            if (backupPath.StartsWith(deleteToken, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            Action removeFile = () => File.Delete(backupPath);
            removeFile.Retry(3);
        }

        /// <summary>
        /// A marker deletes the working file, returning it to its missing state. Otherwise the
        /// backup copy overwrites FullPath.
        /// </summary>
        public IObservable<Unit> ApplyBackup(string backupPath)
        {
            return Observable.Defer(() => Observable.Start(() =>
            {
                if (backupPath.StartsWith(deleteToken, StringComparison.OrdinalIgnoreCase))
                {
                    File.Delete(FullPath);
                    return;
                }

                var fileInfo = new FileInfo(backupPath);
                fileInfo.CopyTo(FullPath, true);
            }, RxApp.TaskpoolScheduler)).Retry(3);
        }

        /// <summary>
        /// Without a loaded diff, the whole file is staged from the model's current and old paths.
        /// </summary>
        public IStageable GetStageable()
        {
            if (DiffViewModel == null)
            {
                return new FileToStage(Model.RelativeFilePath, Model.OldRelativePath);
            }

            return DiffViewModel.GetStageable();
        }

        /// <summary>
        /// Name, Extension, RelativeDirectory, FullPath and Exists are plain properties and raise
        /// no change notification, unlike the properties set above.
        /// </summary>
        public void Update(UncommittedFile newModel)
        {
            Model = newModel;
            ChangeType = newModel.ChangeType;
            RelativePath = newModel.RelativeFilePath;
            RelativePathWindows = newModel.RelativeFilePath.NormalizePath();
            OldRelativePath = newModel.OldRelativePath;

            try
            {
                Name = Path.GetFileName(Model.RelativeFilePath);
                Extension = Path.GetExtension(Model.RelativeFilePath);

                RelativeDirectory = Path.GetDirectoryName(Model.RelativeFilePath);
                FullPath = Path.Combine(Repository.LocalWorkingDirectory, Model.RelativeFilePath.NormalizePath());
                Exists = File.Exists(FullPath);
            }
            catch (PathTooLongException)
            {
                // FullPath, Exists and Extension keep their previous values here, or their
                // defaults on the first call.
                RelativeDirectory = "";
                Name = "***PATH TOO LONG*** The tooltip contains the path of the affected file.";
            }
            catch (ArgumentException)
            {
                // Invalid characters make the System.IO calls throw, so the name and parent
                // directory are parsed from the Windows-form path instead.
                Name = RelativePathWindows.ParseFileName();
                RelativeDirectory = RelativePathWindows.ParseParentDirectory();
                Name += "***Illegal characters in path!***";
            }
        }

        internal string DebuggerDisplay
        {
            get { return string.Format(CultureInfo.InvariantCulture, "Name: {0}, ChangeType, {1}, Path: {2}", Name, ChangeType, FullPath); }
        }
    }
}
