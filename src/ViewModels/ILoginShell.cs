/*
 * Modal shell that can also show the login view directly.
 */
namespace GitHub.ViewModels
{
    public interface ILoginShell : IModalShell
    {
        void ShowLoginView();
    }
}
