/*
 * Represents one file changed in a commit. The constructor works out the parts of the file's path
 * (name, extension, directory, full path on disk) once, and the diff is loaded only when the item
 * is expanded. Setting IsExpanded to true runs LoadDiff, which asks the diff view-model factory to
 * create or update a view model from the current DiffViewModel. Setting it to false yields a
 * CollapsedDiffViewModel. IsLoading follows the command's execution state, and path errors are
 * caught so that a bad path still produces an item whose Name explains the problem.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using LibGit2Sharp;
using NLog;
using ReactiveUI;

namespace GitHub.ViewModels
{
    /// <summary>
    /// The debugger shows the DebuggerDisplay string below, without quotes, in place of the type
    /// name.
    /// </summary>
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class CommittedFileViewModel : ReactiveObject, ICommittedFileViewModel
    {
        private readonly CommittedFile committedFile;
        private readonly ObservableAsPropertyHelper<bool> isLoading;
        private bool isExpanded;
        private string changeType;
        private readonly ObservableAsPropertyHelper<IDiffViewModel> diffViewModel;

        public CommittedFileViewModel(IRepositoryModel repository, CommittedFile committedFileModel, IDiffViewModelFactory selector)
        {
            Ensure.ArgumentNotNull(repository, nameof(repository));
            Ensure.ArgumentNotNull(committedFileModel, nameof(committedFileModel));
            Ensure.ArgumentNotNull(selector, nameof(selector));

            committedFile = committedFileModel;
            Repository = repository;
            Commit = committedFile.CommitIdentity;
            ChangeType = committedFile.ChangeType;
            RelativePath = committedFile.RelativeFilePath;
            // FullPath is built from the normalized path, while Name, Extension and
            // RelativeDirectory come from the raw RelativePath.
            RelativePathWindows = RelativePath.NormalizePath();
            OldRelativePath = committedFile.OldRelativePath.NormalizePath();

            // The Path and File calls can throw on overlong or invalid paths. Any property not set
            // before the throw keeps its default; for example, Exists stays false.
            try
            {
                Name = Path.GetFileName(RelativePath);
                Extension = Path.GetExtension(RelativePath);
                RelativeDirectory = Path.GetDirectoryName(RelativePath);
                FullPath = Path.Combine(Repository.LocalWorkingDirectory, RelativePathWindows);
                Exists = File.Exists(FullPath);
            }
            catch (PathTooLongException)
            {
                // The directory is cleared and Name is replaced with a fixed message, whatever was
                // set before the throw.
                RelativeDirectory = "";
                Name = "***PATH TOO LONG*** The tooltip contains the path of the affected file.";
            }
            catch (ArgumentException)
            {
                // Falls back to string parsing of the normalized path, then appends a warning to
                // whatever name was parsed.
                SplitPath();
                Name += "***Illegal characters in path!***";
            }

            // Passing the current DiffViewModel lets the factory update that instance in place
            // instead of building a new one.
            LoadDiff = ReactiveCommand.CreateAsyncObservable(_ => selector.CreateOrUpdateViewModel(committedFile, DiffViewModel));
            // IsLoading starts as false and subscribes at once rather than on first read.
            isLoading = LoadDiff.IsExecuting.ToProperty(this, x => x.IsLoading, false, null, false);

            var whenExpanded = this.WhenAny(x => x.IsExpanded, x => x.Value);

            // WhenAny emits the current IsExpanded value at once, so DiffViewModel starts as a
            // collapsed placeholder rather than null. Each later true runs the command once; each
            // false supplies a new placeholder.
            diffViewModel =  whenExpanded
                .SelectMany(expanded => expanded ? LoadDiff.ExecuteAsync() : Observable.Return<CollapsedDiffViewModel>(new CollapsedDiffViewModel(committedFileModel)))
                .ToProperty(this, x => x.DiffViewModel, null, null, false);
        }

        public string Name { get; private set; }
        public string Extension { get; private set; }
        public bool Exists { get; private set; }
        public IRepositoryModel Repository { get; private set; }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set { this.RaiseAndSetIfChanged(ref isExpanded, value); }
        }

        public bool IsLoading { get { return isLoading.Value; } }
        public ReactiveCommand<IDiffViewModel> LoadDiff { get; private set; }
        public string OldRelativePath { get; set; }
        public string RelativePathWindows { get; set; }
        public string FullPath { get; set; }
        public ICommitIdentity Commit { get; private set; }

        public string ChangeType
        {
            get { return changeType; }
            set { this.RaiseAndSetIfChanged(ref changeType, value); }
        }

        public bool ShowChangeType
        {
            // Always false, whatever ChangeType holds.
            get { return false; }
        }

        public IDiffViewModel DiffViewModel { get { return diffViewModel.Value; } }
        public string RelativeDirectory { get; set; }

        public string DirectoryWithTrailingSlash
        {
            // For example, with "\" as the separator, "src\ViewModels" becomes "src\ViewModels\",
            // and an empty directory gives "".
            get { return !RelativeDirectory.IsNullOrEmpty() ? RelativeDirectory.EnsureEndsWith(Path.DirectorySeparatorChar) : String.Empty; }
        }

        public string RelativePath { get; set; }
        public bool IsSelected { get; set; }

        internal string DebuggerDisplay
        {
            get
            {
                return
                    string.Format(CultureInfo.InvariantCulture, "Name: {0}, ChangeType, {1}, Path: {2}", Name, ChangeType, FullPath);
            }
        }

        /// <summary>
        /// Only the invalid-characters path uses this, so it relies on string helpers rather than
        /// the Path methods that just threw.
        /// </summary>
        private void SplitPath()
        {
            Name = RelativePathWindows.ParseFileName();
            RelativeDirectory = RelativePathWindows.ParseParentDirectory();
        }
    }
}
