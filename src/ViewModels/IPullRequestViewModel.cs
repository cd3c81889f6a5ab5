/*
 * Reactive pull request contract: a new pull request view model, an icon flag and an observable
 * refresh of open pull requests.
 */
using System;
using System.Reactive;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface IPullRequestViewModel : IReactiveObject
    {
        INewPullRequestViewModel NewPullRequest { get;  }
        bool ShowPullRequestIcon { get; }

        /// <summary>
        /// Refreshes the open pull requests.
        /// </summary>
        IObservable<Unit> RefreshOpenPullRequests();
    }
}
