/*
 * Surface for a view of one selected commit: author, avatar, full and short SHA, the message split
 * into first line and details (each as a string and as an InlineModel list), the changed files,
 * and commands to copy the SHA, revert and view on the host.
 */
using GitHub.Models;
using System.Windows.Media.Imaging;
using ReactiveUI;
using System.Reactive;

namespace GitHub.ViewModels
{
    public interface ISelectedCommitViewModel
    {
        string Author { get; }
        BitmapSource Avatar { get; }
        bool CanViewOnGitHub { get; }
        ReactiveCommand<object> CopySha { get; }
        string HostLabel { get; }
        bool IsDetachedHead { get; set; }
        bool IsLoadingFiles { get; }
        bool IsMultiLineMessage { get; }
        bool IsMultiLineMessageShowing { get; set; }
        /// <summary>
        /// Nullable, so ExpandAll can be null besides true and false.
        /// </summary>
        bool? ExpandAll { get; }
        string MessageDetails { get; }
        ReactiveList<InlineModel> MessageDetailsModel { get; }
        string MessageFirstLine { get; }
        ReactiveList<InlineModel> MessageFirstLineModel { get; }
        IRepositoryModel Repository { get; }
        /// <summary>
        /// Settable, unlike the other commands here.
        /// </summary>
        ReactiveCommand<Unit> Revert { get; set; }
        string RevertButtonText { get; }
        ICommitViewModel SelectedCommit { get; set; }
        string Sha { get; }
        string ShortSha { get; }
        ReactiveCommand<Unit> ViewOnGitHub { get; }
        string ViewOnHostLabel { get; }
        ReactiveList<ICommittedFileViewModel> Files { get; }
    }
}
