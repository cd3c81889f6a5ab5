/*
 * Contract for composing a new commit in the repository view. The message is built from a settable
 * title and description, and a command yields the resulting commit view model. It keeps file
 * selection state with counts and a tri-state select-all. It also covers observable hooks for when
 * change loading finishes, for discarding files and for refreshing the working directory, plus
 * context menus.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface INewCommitViewModel : IFilesContextMenuHost, ICommitIdentity
    {
        GitHub.UI.IAutoCompleteAdvisor AutoCompleteAdvisor { get; }

        IRepositoryViewModel RepositoryViewModel { get; }
        IRepositoryModel Repository { get; }
        FilesContextMenu ContextMenu { get; }
        FilesHeaderContextMenu HeaderContextMenu { get; }

        ReactiveCommand<ICommitViewModel> CreateCommit { get; }
        bool CanCreateCommit { get; }
        bool IsCommitting { get; }
        bool IsLoadingChanges { get; set; }
        /// <summary>
        /// Nullable, so it has three states; with a WPF CheckBox, null shows as the indeterminate
        /// state.
        /// </summary>
        bool? SelectAll { get; set; }
        /// <summary>
        /// Read-only, while MessageTitle and MessageDescription are settable, so edits go through
        /// those two.
        /// </summary>
        string Message { get; }
        string MessageDescription { get; set; }
        string MessageTitle { get; set; }
        string CurrentBranchName { get; }
        string SelectedFileCountText { get; }
        int ModifiedFilesCount { get; }
        int SelectedFileCount { get; set; }
        bool NoChangesFound { get; }

        IObservable<Unit> LoadFinished(List<IUncommittedFileViewModel> newFiles);
        ReactiveCommand<Unit> OpenInExplorer { get; }
        /// <summary>
        /// Takes committed file view models, though LoadFinished passes uncommitted ones.
        /// </summary>
        IObservable<Unit> DiscardFiles(IEnumerable<ICommittedFileViewModel> items);
        void OnAllOpened();
        IObservable<Unit> RefreshWorkingDirectory();
    }
}
