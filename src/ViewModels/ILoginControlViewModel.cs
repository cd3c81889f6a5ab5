using System;
using System.Reactive;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    /// <summary>
    /// The sign-in forms for the public service and an enterprise server. LoginMode says which of
    /// them are offered: those of the hosts not signed in to.
    /// </summary>
    public interface ILoginControlViewModel : IReactiveObject
    {
        ILoginToGitHubViewModel GitHubLogin { get; }
        ILoginToGitHubForEnterpriseViewModel EnterpriseLogin { get; }
        LoginMode LoginMode { get; }

        /// <summary>
        /// The result of every sign-in through either form.
        /// </summary>
        IObservable<AuthenticationResult> AuthenticationResults { get; }

        ReactiveCommand<object> CancelCommand { get; }

        /// <summary>
        /// Empties both forms.
        /// </summary>
        IObservable<Unit> Reset();
    }
}
