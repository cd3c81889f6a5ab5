/*
 * Exposes the repository's first unpublished commit, and whether it can be undone, as bindable
 * properties. The commit follows the comparison graph's stream. CanUndoFirstCommit is true exactly
 * when that commit is non-null, and its change notifications drive the undo command's can-execute
 * observable.
 */
using ReactiveUI;
using GitHub.ViewModels;
using GitHub.Helpers;
using System.Reactive.Linq;

namespace GitHub.Models
{
    public class UndoLatestCommitState : ReactiveObject, IUndoLatestCommitState
    {
        readonly ObservableAsPropertyHelper<bool> canUndoFirstCommit;
        readonly ObservableAsPropertyHelper<ICommitModel> firstUnpublishedCommit;

        public UndoLatestCommitState(IRepositoryViewModel repositoryViewModel)
        {
            Ensure.ArgumentNotNull(repositoryViewModel, "repositoryViewModel");

            firstUnpublishedCommit = repositoryViewModel.ComparisonGraph.FirstUnpublishedCommit.ToProperty(this, x => x.FirstUnpublishedCommit);
            // Derived from the FirstUnpublishedCommit property rather than the source stream, so
            // it updates after that property has changed.
            canUndoFirstCommit = this.WhenAny(x => x.FirstUnpublishedCommit, x => x.Value)
                .Select(tip => tip != null)
                .ToProperty(this, x => x.CanUndoFirstCommit);
        }

        public ICommitModel FirstUnpublishedCommit { get { return firstUnpublishedCommit.Value; } }

        public bool CanUndoFirstCommit { get { return canUndoFirstCommit.Value; } }
    }
}
