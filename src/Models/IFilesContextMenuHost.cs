/*
 * Host for the uncommitted-files context menu. It exposes the changed files, the file collection
 * and the current selection, and offers add, remove and refresh operations with property-change
 * notification.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.Models
{
    public interface IFilesContextMenuHost : IReactiveNotifyPropertyChanged
    {
        IReadOnlyList<IUncommittedFileViewModel> ChangedFiles { get; }
        UncommittedFileCollection Files { get; }
        IUncommittedFileViewModel SelectedFile { get; }
        void AddFile(IUncommittedFileViewModel file);
        void RemoveFile(IUncommittedFileViewModel file);

        IObservable<Unit> RefreshFiles();
    }
}
