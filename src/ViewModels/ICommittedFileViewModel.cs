/*
 * Extends the file view model with a full path, its owning commit, expanded and loading flags, and
 * a command whose result is a diff view model.
 */
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface ICommittedFileViewModel : IFileViewModel
    {
        string FullPath { get; }
        string RelativeDirectory { get; set; }
        ICommitIdentity Commit { get; }
        bool IsExpanded { get; set; }
        bool IsLoading { get; }
        ReactiveCommand<IDiffViewModel> LoadDiff { get; }
    }
}
