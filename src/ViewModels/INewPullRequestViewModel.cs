/*
 * Contract for drafting a pull request: a title, a description, a base branch selector and the
 * compare branch name. Create and cancel commands go with merge state, status text, flags choosing
 * which panel shows, and the created pull request's URL and model.
 */
using System.Collections.Generic;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface INewPullRequestViewModel
    {
        string Title { get; set; }
        string Description { get; set; }
        IBranchSelectionViewModel Base { get; }
        string CompareBranchName { get; }

        /// <summary>
        /// The command's result is an Octokit pull request, while PullRequest below is the app's
        /// own PullRequestModel.
        /// </summary>
        ReactiveCommand<Octokit.PullRequest> Create { get; }
        ReactiveCommand<object> Cancel { get; }
        IEnumerable<InlineModel> HappinessInlines { get; }
        MergeState MergeState { get; }
        bool ShowPullRequestCreated { get; }
        bool ShowTutorialPullRequestCreated { get; }
        bool ShowCreatePullRequest { get; }
        bool ShowWillSyncText { get; }
        string StatusText { get;  }
        System.Uri Url { get;  }
        ReactiveCommand<System.Reactive.Unit> OpenInBrowser { get;  }
        PullRequestModel PullRequest { get; }

        void Refresh();
    }
}
