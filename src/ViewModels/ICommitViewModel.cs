/*
 * Selectable commit for display, built on the commit identity. It shows the short SHA, the author
 * and avatar, and the message split into first line, details and inline models. It adds a relative
 * time with an update command, plus the commit's files loaded through an observable with a file
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media.Imaging;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using ReactiveUI;
using Splat;
using System.Reactive.Subjects;
using System.Reactive;
using GitHub.UI;

namespace GitHub.ViewModels
{
    public interface ICommitViewModel : ISelectable, ICommitIdentity
    {
        string ShortSha { get; }
        string Author { get; }
        BitmapSource Avatar { get; }
        string MessageFirstLine { get; }
        string MessageDetails { get; }
        IReactiveList<InlineModel> MessageModel { get; }
        ICommitModel Model { get; }
        string FriendlyRelativeCommitTime { get; }
        CommitMessage CommitMessage { get; }

        ReactiveCommand<object> UpdateCommitTime { get; }

        /// <summary>
        /// LoadFilesInCommit yields a read-only list of concrete CommittedFileViewModel objects.
        /// FilesInCommit and SelectedFile use the ICommittedFileViewModel interface instead.
        /// </summary>
        IObservable<IReadOnlyList<CommittedFileViewModel>> LoadFilesInCommit();
        int FilesInCommitCount { get; }
        bool CanShowFileCount { get; }
        IEnumerable<ICommittedFileViewModel> FilesInCommit { get; }
        bool IsFileListExpanded { get; set; }
        string ToolTip { get; }
        ICommittedFileViewModel SelectedFile { get; set; }
    }
}
