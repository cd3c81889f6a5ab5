/*
 * Diff view model that shows an error message and offers a command to contact support.
 */
using System.Reactive;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface IErrorDiffViewModel : IDiffViewModel
    {
        ReactiveCommand<Unit> ContactGitHubSupport { get; }
        string ErrorMessage { get; }
    }
}
