/*
 * Commit history contract: a commit list, a command to load more commits, the selected commit's
 * view model, and flags for having commits and for a selection.
 */
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface IHistoryViewModel : IReactiveObject
    {
        CommitListViewModel Commits { get; }
        IReactiveCommand<System.Reactive.Unit> LoadMoreCommits { get; }
        ISelectedCommitViewModel SelectedCommitViewModel { get; }
        bool HasCommits { get; }
        bool IsCommitSelected { get; }
    }
}
