/*
 * A plain property bag for the history view: the constructor only makes an empty
 * CommitListViewModel, while LoadMoreCommits and SelectedCommitViewModel stay null and HasCommits
 * and IsCommitSelected stay false.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.SampleData
{
    /// <summary>
    /// Design-time history: an empty commit list with nothing selected.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class HistoryViewModelDesigner : ReactiveObject, IHistoryViewModel
    {
        public HistoryViewModelDesigner()
        {
            Commits = new CommitListViewModel();
        }

        public CommitListViewModel Commits { get; set; }
        public IReactiveCommand<Unit> LoadMoreCommits { get; set; }
        public ISelectedCommitViewModel SelectedCommitViewModel { get; set; }
        public bool HasCommits { get; set; }
        public bool IsCommitSelected { get; set; }
    }
}
