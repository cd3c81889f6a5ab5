/*
 * Tracks a repository's open pull requests and whether a pull request icon should show. Pull
 * requests emitted by the new-pull-request view model are appended to the repository's list.
 * RefreshOpenPullRequests queries the origin owner and, when set, the upstream owner, replaces the
 * list, and then tells the new-pull-request view model to refresh. The icon flag is recomputed
 * from hosting, login, head, pending pull request and tutorial state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Models;
using ReactiveUI;
using Octokit;
using System.Globalization;
using GitHub.Extensions;
using NLog;

namespace GitHub.ViewModels
{
    public class PullRequestViewModel : ReactiveObject, IPullRequestViewModel
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly ObservableAsPropertyHelper<bool> showPullRequestIcon;
        IRepositoryModel repository;

        public PullRequestViewModel(IRepositoryModel repositoryModel, INewPullRequestViewModel newPullRequest)
        {
            Repository = repositoryModel;
            NewPullRequest = newPullRequest;

            NewPullRequest.Create
                .WhereNotNull()
                .Select(ToPullRequestModel)
                .Subscribe(pull =>
                {
                    // Builds a copy of the current list plus the new item and assigns it, instead
                    // of adding to the existing list in place.
                    var pulls = new List<PullRequestModel>(Repository.OpenPullRequests) {pull};
                    Repository.OpenPullRequests = pulls;
                });

            var hosted = this.WhenAny(
                x => x.Repository.IsHosted,
                x => x.Value);

            var loggedIn = this.WhenAny(
                x => x.Repository.RepositoryHost.IsLoggedIn,
                x => x.Value);

            // CombineLatest emits only once every source has a value; StartWith(false) gives the
            // login source one at once. Example: hosted, attached head, logged out but with a
            // pending pull request gives true; if any of the first conditions fails, the result
            // falls back to isTutorial.
            showPullRequestIcon = hosted
                .CombineLatest(
                    loggedIn.StartWith(false),
                    this.WhenAny(x => x.Repository.Head, x => x.Value),
                    this.WhenAny(x => x.NewPullRequest.PullRequest, x => x.Value),
                    this.WhenAny(x => x.Repository.IsTutorial, x => x.Value),
                    (isHosted, isLoggedIn, head, pullRequest, isTutorial) =>
                        isHosted && head != null && !head.IsDetached && (isLoggedIn || pullRequest != null) ? true :
                        isTutorial)
                .ToProperty(this, x => x.ShowPullRequestIcon);
        }

        public IRepositoryModel Repository
        {
            get { return repository; }
            private set { this.RaiseAndSetIfChanged(ref repository, value); }
        }

        public bool ShowPullRequestIcon
        {
            get { return showPullRequestIcon.Value; }
        }

        public IObservable<Unit> RefreshOpenPullRequests()
        {
            // Deferred so the host check and both queries run at subscription time; with no host
            // it completes empty, leaving the list untouched and skipping the refresh.
            return Observable.Defer(() =>
            {
                if (repository.RepositoryHost == null)
                {
                    return Observable.Empty<IList<PullRequestModel>>();
                }

                IObservable<PullRequest> upstream = Observable.Empty<PullRequest>();

                var origin = repository.RepositoryHost.ApiClient.GetOpenPullRequests(repository.Owner, repository.Name);

                if (repository.UpstreamRemoteName != null)
                {
                    // The upstream query uses the upstream remote name as the owner with the same
                    // repository name.
                    upstream = repository.RepositoryHost.ApiClient.GetOpenPullRequests(repository.UpstreamRemoteName, repository.Name);
                }

                // An error from either query ends the merged stream empty, so ToList still emits
                // whatever arrived before it and that possibly partial list replaces the stored
                // one.
                var query = origin
                    .Merge(upstream)
                    .Catch<PullRequest, Exception>(ex =>
                    {
                        log.Warn(
                            string.Format(CultureInfo.InvariantCulture,
                            "Error refreshing pull requests from server '{0}'", repository.CloneUrl),
                            ex);

                        return Observable.Empty<PullRequest>();
                    })
                    .Select(ToPullRequestModel)
                    .ToList()
                    .ObserveOn(RxApp.TaskpoolScheduler)
                    .Do(pullRequestModels => repository.OpenPullRequests = pullRequestModels.ToList())
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(_ => { }, () =>
                    {
                        NewPullRequest.Refresh();
                    });

                return query;
            }).AsCompletion();
        }

        /// <summary>
        /// CompareRepositoryNameWithOwner is null when the pull request's head has no repository.
        /// </summary>
        static PullRequestModel ToPullRequestModel(PullRequest pull)
        {
            return new PullRequestModel
            {
                Id = pull.Number,
                Url = pull.HtmlUrl.ToString(),
                CompareBranch = pull.Head.Ref,
                CompareRepositoryNameWithOwner = pull.Head.Repository != null ? pull.Head.Repository.FullName : null
            };
        }

        public INewPullRequestViewModel NewPullRequest { get; private set; }
    }
}
