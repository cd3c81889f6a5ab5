using GitHub.Extensions;
using GitHub.Helpers;
using LibGit2Sharp;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using GitHub.ViewModels;

namespace GitHub.Models
{
    /// <summary>
    /// Exported under two contracts so the same history can be imported as either.
    /// </summary>
    [Export(typeof(IHistoryModel))]
    [Export(typeof(IHistoryCommitState))]
    public class History : ReactiveObject, IHistoryModel
    {
        readonly Lazy<ISelectedCommitViewModel> selectedCommitViewModel;
        readonly ObservableAsPropertyHelper<bool> hasLocalOnlyCommits;
        readonly ObservableAsPropertyHelper<bool> hasCommits;
        readonly ObservableAsPropertyHelper<bool> isCommitSelected;
        readonly ObservableAsPropertyHelper<ICommitModel> selectedCommit;

        [ImportingConstructor]
        public History(Lazy<ISelectedCommitViewModel> selectedCommitViewModel)
        {
            Ensure.ArgumentNotNull(selectedCommitViewModel, "selectedCommitViewModel");
            this.selectedCommitViewModel = selectedCommitViewModel;

            // Selection starts empty in both groups, so no commit is selected until one is chosen.
            Commits = new CommitGroup { SelectedItem = null };
            UnpublishedCommits = new CommitGroup { SelectedItem = null };

            // Published selection wins; the unpublished one is used only when no published commit
            // is selected.
            selectedCommit = this.WhenAny(
                x => x.Commits.SelectedItem,
                y => y.UnpublishedCommits.SelectedItem,
                (x, y) => x.Value ?? y.Value)
                .ToProperty(this, x => x.SelectedCommit);

            isCommitSelected = this.WhenAny(x => x.SelectedCommit, x => x.Value != null)
                .ToProperty(this, x => x.IsCommitSelected);

            var localOnlyCommits = UnpublishedCommits.CollectionCountChanged;
            // StartWith(0) gives the flag a false value before the group first reports a count
            // change.
            hasLocalOnlyCommits = (from commitCount in localOnlyCommits.StartWith(new[] { 0 })
                                   select commitCount > 0)
                                   .ToProperty(this, x => x.HasLocalOnlyCommits);

            var publishedCommits = Commits.CollectionCountChanged;
            hasCommits = (from commitCount in publishedCommits.StartWith(new[] { 0 })
                          select commitCount > 0)
                          .ToProperty(this, x => x.HasCommits);

            this.selectedCommitViewModel = selectedCommitViewModel;

            // Every change of the combined selection is pushed to the selected-commit view model.
            selectedCommit.Subscribe(x =>
            {
                SelectedCommitViewModel.SelectedCommit = x;
            });
        }

        /// <summary>
        /// The current count of both published and unpublished commits of this current history
        /// </summary>
        public int Count { get { return Commits.Count  + UnpublishedCommits.Count; } }

        public IRepositoryModel Repository
        {
            get { return SelectedCommitViewModel.Repository; }
            set
            {
                // Only a different repository clears the commits; the new value is not stored
                // here, since the repository is read back from the view model.
                if (value != SelectedCommitViewModel.Repository)
                {
                    ClearCommits();
                }
            }
        }

        /// <summary>
        /// The published commits
        /// </summary>
        public CommitGroup Commits { get; private set; }

        /// <summary>
        /// Are there any local commits?
        /// </summary>
        public bool HasLocalOnlyCommits { get { return hasLocalOnlyCommits.Value; } }

        /// <summary>
        /// Does The history have any commits at all?
        /// </summary>
        public bool HasCommits { get { return hasCommits.Value; } }

        /// <summary>
        /// Is a commit selected?
        /// </summary>
        public bool IsCommitSelected { get { return isCommitSelected.Value; } }

        /// <summary>
        /// The currently selected commit
        /// </summary>
        public ICommitModel SelectedCommit { get { return selectedCommit.Value; } }

        /// <summary>
        /// Clears the currently selected commit
        /// </summary>
        public void ClearSelectedCommit()
        {
            Commits.SelectedItem = null;
            UnpublishedCommits.SelectedItem = null;
        }

        /// <summary>
        /// The unpublished commits (i.e not yet pushed)
        /// </summary>
        public CommitGroup UnpublishedCommits { get; private set; }

        /// <summary>
        /// Deselects any existing commits
        /// </summary>
        public void ShowNewCommit()
        {
            ClearSelectedCommit();
        }

        /// <summary>
        /// Clears all commits from the history
        /// </summary>
        public void ClearCommits()
        {
            Commits.Clear();
            UnpublishedCommits.Clear();
        }

        /// <summary>
        /// Selects the first commit in the history
        /// </summary>
        public ICommitModel SelectFirstCommit()
        {
            // Unpublished commits come first, so the newest local commit is chosen before any
            // published one.
            return UnpublishedCommits.SelectFirstCommit() ?? Commits.SelectFirstCommit();
        }

        /// <summary>
        /// Selects the commit in the history that matches the provided sha
        /// </summary>
        public ICommitModel SelectCommit(string sha)
        {
            // Searches unpublished commits first; returns null when neither group has the sha.
            return UnpublishedCommits.SelectCommit(sha) ?? Commits.SelectCommit(sha);
        }

        /// <summary>
        /// Provides the first commit in the history
        /// </summary>
        public ICommitModel FirstCommit
        {
            get { return UnpublishedCommits.FirstOrDefault() ?? Commits.FirstOrDefault(); }
        }

        /// <summary>
        /// Resolved on first use, so the view model is not created while this object is built.
        /// </summary>
        public ISelectedCommitViewModel SelectedCommitViewModel { get { return selectedCommitViewModel.Value; } }
    }
}
