/*
 * Login button state: label text, the login command and a logged-in flag.
 */
using System.Reactive;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface IShowLoginButtonModel
    {
        string Text { get; }
        ReactiveCommand<object> ShowLoginCommand { get; }
        bool IsLoggedIn { get; }
    }
}
