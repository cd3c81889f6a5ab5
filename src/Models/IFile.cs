/*
 * Describes one file entry in a repository for committing: its names, paths and directories, its
 * change type, whether it is untracked or included in the commit, and its diff, with RenderDiff
 * taking a supplied git client and IsDiffLoading settable. CreateBackup yields a string, and
 * DestroyBackup and ApplyBackup each take a backup path string.
 */
using System;
using System.Reactive;
using GitHub.Extensions;
using GitHub.Helpers;
using ReactiveUI;

namespace GitHub.Models
{
    public interface IFile : ISelectable, IReactiveNotifyPropertyChanged
    {
        string Name { get; }
        bool IsUntracked { get; set; }
        string RelativePath { get; }
        string OldRelativePath { get; set; }
        string FullPath { get; }
        bool IncludeInCommit { get; set; }
        string ChangeType { get; set; }
        object DiffContent { get; }
        string RelativeDirectory { get; set; }
        string FullDirectory { get; set; }
        string DirectoryWithTrailingSlash { get; }
        bool IsDiffLoading { get; set; }
        IRepositoryModel Repository { get; }
        ICommitIdentity Commit { get; }

        void RenderDiff(IGitClient gitClient);
        IObservable<string> CreateBackup();
        void DestroyBackup(string backupPath);
        IObservable<Unit> ApplyBackup(string backupPath);
    }
}
