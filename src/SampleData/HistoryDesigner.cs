/*
 * Builds a sample commit history for one repository, with five commits and two unpublished ones.
 * The selected-commit view model is created from the same repository, and its selected commit
 * becomes both the current and the first commit. The selection and clearing methods change
 * nothing.
 */
using GitHub.Models;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.SampleData
{
    public class HistoryDesigner : ReactiveObject, IHistoryModel, IHistoryCommitState
    {
        public HistoryDesigner(IRepositoryModel repositoryModel)
        {
            Repository = repositoryModel;

            // Count and HasCommits are never updated to match these five commits, so they stay 0
            // and false.
            Commits = new CommitGroup
            { 
                 new CommitDesigner(),
                 new CommitDesigner(),
                 new CommitDesigner(),
                 new CommitDesigner(),
                 new CommitDesigner()
            };

            UnpublishedCommits = new CommitGroup
            {
                 new CommitDesigner(),
                 new CommitDesigner()
            };

            SelectedCommitViewModel = new SelectedCommitViewModelDesigner(repositoryModel);
            // The chained assignment makes SelectedCommit and FirstCommit the same object.
            SelectedCommit = FirstCommit = SelectedCommitViewModel.SelectedCommit;
        }

        public bool HasLocalOnlyCommits { get; private set; }
        public bool IsDetachedHead { get; set; }
        public bool HasCommits { get; private set; }
        public bool IsCommitSelected { get; private set; }
        public int Count { get; private set; }
        public CommitGroup Commits { get; private set; }
        public CommitGroup UnpublishedCommits { get; private set; }
        public ISelectedCommitViewModel SelectedCommitViewModel { get; private set; }
        public IRepositoryModel Repository { get; set; }
        public ICommitModel SelectedCommit { get; private set; }
        public ICommitModel FirstCommit { get; private set; }

        /// <summary>
        /// Returns null rather than a commit, regardless of which commits the model holds.
        /// </summary>
        public ICommitModel SelectFirstCommit()
        {
            return null;
        }

        /// <summary>
        /// The sha is ignored and the result is always null.
        /// </summary>
        public ICommitModel SelectCommit(string sha)
        {
            return null;
        }

        public void ClearSelectedCommit()
        {
        }

        public void ClearCommits()
        {
        }

        public void ShowNewCommit()
        {
        }
    }
}
