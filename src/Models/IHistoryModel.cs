/*
 * Describes a repository's commit history for the UI, adding commit counts, the full and
 * unpublished commit groups, and selection state to the inherited local-only flag. A commit is
 * selected by SHA or as the first one, or the selection is cleared.
 */
namespace GitHub.Models
{
    public interface IHistoryModel : IHistoryCommitState
    {
        bool HasCommits { get; }
        bool IsCommitSelected { get; }
        int Count { get; }
        CommitGroup Commits { get; }
        CommitGroup UnpublishedCommits { get; }
        ViewModels.ISelectedCommitViewModel SelectedCommitViewModel { get; }
        IRepositoryModel Repository { get; set; }
        ICommitModel SelectedCommit { get; }
        ICommitModel SelectFirstCommit();
        ICommitModel SelectCommit(string sha);
        ICommitModel FirstCommit { get; }
        void ClearSelectedCommit();
        void ClearCommits();
        void ShowNewCommit();
    }
}
