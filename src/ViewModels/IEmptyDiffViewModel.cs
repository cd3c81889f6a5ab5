/*
 * Diff view model that shows only a message when there is no diff content.
 */
namespace GitHub.ViewModels
{
    public interface IEmptyDiffViewModel : IDiffViewModel
    {
        string EmptyMessage { get; }
    }
}
