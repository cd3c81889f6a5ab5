/*
 * View model for an uncommitted file: it can be selected, loads its diff through a command, holds
 * a nullable include-in-commit flag and wraps an UncommittedFile model that Update replaces.
 */
using System;
using System.Reactive;
using GitHub.ViewModels;
using GitHub.RepositoryConnections;
using GitHub.Models;
using GitHub.Extensions;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface IUncommittedFileViewModel : IFileViewModel, ISelectable, IReactiveObject
    {
        string GetOpenFolderArguments();
        /// <summary>
        /// CreateBackup yields a path string, which DestroyBackup and ApplyBackup take back as
        /// their argument.
        /// </summary>
        IObservable<string> CreateBackup();
        void DestroyBackup(string backupPath);
        IObservable<Unit> ApplyBackup(string backupPath);
        bool IsLoading { get; }
        IStageable GetStageable();
        void Update(UncommittedFile model);
        UncommittedFile Model { get; }
        string FullPath { get; }
        ReactiveCommand<IDiffViewModel> LoadDiff { get; }
        bool? IncludeInCommit { get; set; }
        void LostFocus();
    }
}
