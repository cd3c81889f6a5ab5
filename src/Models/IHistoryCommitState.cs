/*
 * Exposes, with change notification, whether a history has local-only commits.
 */
using ReactiveUI;

namespace GitHub.Models
{
    public interface IHistoryCommitState : IReactiveNotifyPropertyChanged
    {
        bool HasLocalOnlyCommits { get; }
    }
}
