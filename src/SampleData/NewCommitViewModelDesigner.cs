/*
 * Commit form whose values are set once in the constructor. ChangedFiles reads through to Files,
 * and Message is built from MessageTitle and MessageDescription by
 * NewCommitViewModel.FormatMessage, so the form shows the same message text as the real commit
 * view would. Every method returns at once: the void ones do nothing, and the observable ones give
 * a single Unit and complete, so callers that wait on them carry on straight away.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Models;
using GitHub.UI;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.SampleData
{
    /// <summary>
    /// Design-time commit form: a title and description typed in, no changed files, on master.
    /// The actions do nothing.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class NewCommitViewModelDesigner : ReactiveObject, INewCommitViewModel
    {
        public NewCommitViewModelDesigner()
        {
            Files = new UncommittedFileCollection();
            MessageTitle = "Fix the spelling in the read-me";
            MessageDescription = "Two words were misspelt.";
            CurrentBranchName = "master";
            SelectAll = true;
            // This text is written by hand rather than counted from Files, which stays empty; it
            // agrees with SelectedFileCount, which stays 0, only because both are set that way.
            SelectedFileCountText = "0 files to be committed";
        }

        /// <summary>
        /// Reads Files.Items on each access, so it follows whatever collection Files is set to.
        /// </summary>
        public IReadOnlyList<IUncommittedFileViewModel> ChangedFiles { get { return Files.Items; } }
        public UncommittedFileCollection Files { get; set; }
        public IUncommittedFileViewModel SelectedFile { get; set; }
        public int ParentCount { get; set; }
        public Sha Sha { get; set; }
        public IAutoCompleteAdvisor AutoCompleteAdvisor { get; set; }
        public IRepositoryViewModel RepositoryViewModel { get; set; }
        public IRepositoryModel Repository { get; set; }
        public FilesContextMenu ContextMenu { get; set; }
        public FilesHeaderContextMenu HeaderContextMenu { get; set; }
        public ReactiveCommand<ICommitViewModel> CreateCommit { get; set; }
        public bool CanCreateCommit { get; set; }
        public bool IsCommitting { get; set; }
        public bool IsLoadingChanges { get; set; }
        public bool? SelectAll { get; set; }
        /// <summary>
        /// Built on each read, so setting MessageTitle or MessageDescription changes it, though no
        /// change notice is raised because every property here is a plain auto-property.
        /// </summary>
        public string Message { get { return NewCommitViewModel.FormatMessage(MessageTitle, MessageDescription); } }
        public string MessageDescription { get; set; }
        public string MessageTitle { get; set; }
        public string CurrentBranchName { get; set; }
        public string SelectedFileCountText { get; set; }
        public int ModifiedFilesCount { get; set; }
        public int SelectedFileCount { get; set; }
        public bool NoChangesFound { get; set; }
        public ReactiveCommand<Unit> OpenInExplorer { get; set; }

        public void AddFile(IUncommittedFileViewModel file)
        {
        }

        public void RemoveFile(IUncommittedFileViewModel file)
        {
        }

        public IObservable<Unit> RefreshFiles()
        {
            // Gives one Unit and completes without looking at any files.
            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> LoadFinished(List<IUncommittedFileViewModel> newFiles)
        {
            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> DiscardFiles(IEnumerable<ICommittedFileViewModel> items)
        {
            return Observable.Return(Unit.Default);
        }

        public void OnAllOpened()
        {
        }

        public IObservable<Unit> RefreshWorkingDirectory()
        {
            return Observable.Return(Unit.Default);
        }
    }
}
