/*
 * Text diff view that also exposes its uncommitted diff view model.
 */
using GitHub.ViewModels;

namespace GitHub.Views.Diffs
{
    public interface IUncommittedDiffView : ITextDiffView
    {
        IUncommittedTextDiffViewModel ViewModel { get; }
    }
}
