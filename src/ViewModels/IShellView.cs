/*
 * Exposes only whether the shell should show a progress indicator.
 */
namespace GitHub.ViewModels
{
    public interface IShellView
    {
        bool ShouldShowProgress { get; }
    }
}
