/*
 * State for undoing a commit: the first unpublished commit, and whether the first commit can be
 * undone.
 */
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;

namespace GitHub.Models
{
    public interface IUndoLatestCommitState : IReactiveNotifyPropertyChanged
    {
        ICommitModel FirstUnpublishedCommit { get; }
        bool CanUndoFirstCommit { get; }
    }
}
