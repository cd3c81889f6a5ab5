/*
 * Diff view model for Git LFS files that wraps another diff view model.
 */
namespace GitHub.ViewModels
{
    public interface IGitLfsDiffViewModel : IDiffViewModel
    {
        IDiffViewModel DiffViewModel { get; }
    }
}
