/*
 * Drives the form that opens a pull request from the repository's current branch into the branch
 * chosen through Base. The constructor builds Rx pipelines. The head and the selected base branch
 * feed a merge-status check, local-commit checks and a lookup of commits unique to the compare
 * branch. Those results decide whether Create is enabled and what StatusText shows. Create runs
 * CreateImpl, which syncs the compare branch and, when needed, pushes the base branch before
 * calling the API. While activated, the view model keeps PullRequest, the error display and the
 * auto-filled Title and Description up to date.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using GitHub.Api;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using NLog;
using Octokit;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.ViewModels
{
    public class NewPullRequestViewModel : ReactiveObject, INewPullRequestViewModel, ISupportsActivation
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Phrases shown after a pull request appears; createInlines picks one at random each time
        /// PullRequest changes to a non-null value.
        /// </summary>
        static readonly List<string> happinesses = new List<string>
        {
            "Awesome work!", "Nice!", "Good work!", "Well done!",
            ":tada: Celebrate! :tada:", ":notes::sparkling_heart:", ":star2::zap:",
        };
        /// <summary>
        /// Shared replaying stream, so CreateImpl can read the latest value with Take(1) without
        /// starting a new lookup.
        /// </summary>
        readonly IObservable<bool> baseHasLocalCommits;
        readonly IGitClient gitClient;
        readonly IUsageTracker usageTracker;
        readonly ReactiveCommand<Unit> syncCommand;
        /// <summary>
        /// True when either the selected base branch or the head branch has local commits; the
        /// value is replayed to every subscriber.
        /// </summary>
        readonly IObservable<bool> hasLocalCommits;

        readonly ObservableAsPropertyHelper<string> statusText;
        readonly ObservableAsPropertyHelper<bool> showPullRequestCreated;
        readonly ObservableAsPropertyHelper<bool> showTutorialPullRequestCreated;
        readonly ObservableAsPropertyHelper<bool> showCreatePullRequest;
        readonly ObservableAsPropertyHelper<bool> showWillSyncText;

        PullRequestModel pullRequest;
        readonly ObservableAsPropertyHelper<Uri> url;

        IRepositoryModel repository;
        string title;
        string description;
        readonly ObservableAsPropertyHelper<string> compareBranchName;
        IEnumerable<InlineModel> happinessInlines;

        readonly ObservableAsPropertyHelper<MergeState> mergeState;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        public NewPullRequestViewModel(IRepositoryModel repositoryModel, IGitClient gitClient, IInlineTextProvider textProvider,
            IObservable<bool> repositoryIsBusy, ReactiveCommand<Unit> syncCommand,
            IBranchSelectionViewModel @base, IBrowser browser, IUsageTracker usageTracker)
        {
            Ensure.ArgumentNotNull(repositoryModel, "repositoryModel");
            Ensure.ArgumentNotNull(gitClient, "gitClient");
            Ensure.ArgumentNotNull(syncCommand, "syncCommand");
            Ensure.ArgumentNotNull(textProvider, "textProvider");
            Ensure.ArgumentNotNull(repositoryIsBusy, "repositoryIsBusy");
            Ensure.ArgumentNotNull(syncCommand, "syncCommand");
            Ensure.ArgumentNotNull(@base, "@base");
            Ensure.ArgumentNotNull(browser, "browser");
            Ensure.ArgumentNotNull(usageTracker, "usageTracker");

            this.gitClient = gitClient;
            this.syncCommand = syncCommand;
            this.usageTracker = usageTracker;

            Activator = new ViewModelActivator();

            Base = @base;
            Repository = repositoryModel;
            HappinessInlines = new InlineModel[0];

            Cancel = ReactiveCommand.Create();


            // Null when there is no head or the head is detached, and every downstream check
            // treats a null compare branch as not ready.
            compareBranchName = this.WhenAny(x => x.Repository.Head, x => x.Value)
                .Select(x => x != null && !x.IsDetached ? x.DisplayName : null)
                .ToProperty(this, x => x.CompareBranchName);

            // Anonymous types compare by value, so DistinctUntilChanged drops repeats of the same
            // base/compare pair.
            var mergeBaseBranch = this.WhenAny(x => x.Base.SelectedBranch, x => x.CompareBranchName, (branch, compare) => new { Branch = branch.Value, Compare = compare.Value })
                .DistinctUntilChanged();

            var currentBranch = this.WhenAny(x => x.Repository.Head, x => x.Value);

            // Each new combination starts its own check and first emits Processing. If MergeStatus
            // fails, the error is logged and the inner stream completes empty, so the state stays
            // Processing for that pair.
            mergeState = mergeBaseBranch.CombineLatest(currentBranch, (branches, head) => new { Branches = branches, Head = head })
                .SelectMany(x =>
                {
                    if (x.Branches.Branch == null || x.Branches.Compare == null || x.Head == null || x.Head.IsDetached)
                        return Observable.Return(MergeState.Processing);

                    return gitClient.MergeStatus(Repository, x.Branches.Branch.Name, x.Branches.Compare)
                        .Catch<bool, Exception>(ex =>
                        {
                            log.Warn(String.Format(CultureInfo.InvariantCulture,
                                "Error getting merge status between {0} and {1}",
                                x.Branches.Branch.Name, x.Branches.Compare), ex);
                            return Observable.Empty<bool>();
                        })
                        .Select(mergeable => mergeable ? MergeState.CanMerge : MergeState.CannotMerge)
                        .StartWith(MergeState.Processing);
                })
                .ToProperty(this, x => x.MergeState, MergeState.Processing);

            // Skip(1) drops the value WhenAny emits on subscription. As a result,
            // baseHasLocalCommits, and hasLocalCommits built from it, emit nothing until the base
            // selection changes after subscription.
            var headBranchChanged = this.WhenAny(x => x.Base.SelectedBranch, x => x.Value)
                .Skip(1);

            // Switch abandons the lookup for a previously selected base branch. Errors become
            // false, and Replay(1).RefCount shares one lookup among all subscribers.
            baseHasLocalCommits = headBranchChanged
                .Select(baseBranch =>
                {
                    if (baseBranch == null)
                        return Observable.Return(false);

                    return Repository.CreateConcurrentConnection(conn => conn.HasLocalCommitsOnBranch(baseBranch))
                        .CatchMissingRepositoryAndThrowUserError()
                        .Catch<bool, Exception>(ex =>
                        {
                            log.Warn(String.Format(CultureInfo.InvariantCulture,
                                "Failed to fetch local commits from base branch: {0}", baseBranch.Name), ex);
                            return Observable.Return(false);
                        });
                })
                .Switch()
                .Replay(1)
                .RefCount();

            // Heads are filtered out when null, but a head whose Branch is null still yields false
            // so the combined stream keeps a value.
            var headHasLocalCommits = this.WhenAny(x => x.Repository.Head, x => x.Value)
                .Where(x => x != null)
                .Select(x => x.Branch)
                .Select(head =>
                {
                    if (head == null)
                        return Observable.Return(false);

                    return Repository.CreateConcurrentConnection(conn => conn.HasLocalCommitsOnBranch(head))
                        .CatchMissingRepositoryAndThrowUserError()
                        .Catch<bool, Exception>(ex =>
                        {
                            log.Warn(String.Format(CultureInfo.InvariantCulture,
                                "Failed to fetch local commits from HEAD: {0}", head.Name), ex);
                            return Observable.Return(false);
                        });
                })
                .Switch()
                .Replay(1)
                .RefCount();

            // CombineLatest needs one value from each side before hasLocalCommits emits anything.
            hasLocalCommits = baseHasLocalCommits.CombineLatest(headHasLocalCommits, (baseHasCommits, headHasCommits) => baseHasCommits || headHasCommits).Replay(1).RefCount();

            var showBranchesAndModel = this.WhenAny(x => x.Base.SelectedBranch, x => x.CompareBranchName, (branch, compare) => new { BaseBranch = branch.Value, CompareBranch = compare.Value })
                .Where(x => x.BaseBranch != null && x.CompareBranch != null);

            // Pairs the selected base branch model with the compare branch model fetched by name.
            // Switch drops results for a stale pair, and a failed fetch emits nothing.
            var branchCommits = showBranchesAndModel.Select(x =>
                    new []
                    {
                        Observable.Return(x.BaseBranch),
                        gitClient.GetBranch(Repository, null, x.CompareBranch)
                    }.CombineLatest()
                    .Catch<IList<IBranchModel>, Exception>(ex =>
                    {
                        log.Warn(String.Format(CultureInfo.InvariantCulture,
                            "Error fetching {0} and {1} branches",
                            x.CompareBranch, x.BaseBranch), ex);
                        return Observable.Empty<IList<IBranchModel>>();
                    }))
                .Switch();

            // The hasLocalCommits value is ignored; it only triggers a reload, so new local
            // commits refresh the unique-commit list.
            var uniqueCommits = branchCommits.CombineLatest(hasLocalCommits, (branches, _) => branches)
                .Select(branches =>
                {
                    // The pair is (base, compare), as branchCommits builds it.
                    var baseBranch = branches[0].CanonicalName;
                    var compareBranch = branches[1].CanonicalName;
                    // Downstream code only checks whether the list is empty or has exactly one
                    // entry. A failed read emits nothing, leaving the previous list in place.
                    return repository.CreateConcurrentConnection(conn => conn.GetMessagesForUniqueCommits(baseBranch, compareBranch, 2))
                        .CatchMissingRepositoryAndThrowUserError()
                        .Catch<IReadOnlyList<CommitMessage>, Exception>(ex =>
                        {
                            log.Warn("Could not load unique commits", ex);
                            return Observable.Empty<IReadOnlyList<CommitMessage>>();
                        });
                })
                .Switch()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Replay(1)
                .RefCount();

            // Example: title "Fix", base "main", compare "main" gives false because the names
            // match; a blank title also gives false.
            var validDetails = this.WhenAny(x => x.Title, x => x.Base.SelectedBranch, x => x.CompareBranchName, (prTitle, branch, compare) =>
                !String.IsNullOrWhiteSpace(prTitle.Value) && branch.Value != null && compare.Value != null && branch.Value.Name != compare.Value);

            // Enabled only when the repository is not busy, the details are valid and at least one
            // unique commit exists. Nothing emits until all three sources have produced a value.
            var canCreate =
                repositoryIsBusy.CombineLatest(validDetails, uniqueCommits, (busy, detailsValid, commits) =>
                    !busy && detailsValid == true && commits.Any());

            Create = ReactiveCommand.CreateAsyncObservable(canCreate, _ => CreateImpl());

            // Emits only for non-tutorial repositories, following whether a matching PullRequest
            // exists.
            showPullRequestCreated = this.WhenAny(x => x.PullRequest, x => x.Value)
                .Select(pullRequest => pullRequest != null)
                .Where(pr => !repository.IsTutorial)
                .ToProperty(this, x => x.ShowPullRequestCreated);
            // For tutorial repositories this subscribes to Create's results and turns true on the
            // first result. CreateImpl returns null there, so no real pull request is needed.
            showTutorialPullRequestCreated = this.WhenAny(x => x.PullRequest, x => x.Value)
                .Where(_ => repository.IsTutorial)
                .Select(_ => Create)
                .Switch()
                .Select(_ => true)
                .ToProperty(this, x => x.ShowTutorialPullRequestCreated);

            // The create form shows only while neither the created view nor the tutorial view is
            // showing.
            showCreatePullRequest = this.WhenAny(x => x.ShowPullRequestCreated, x => x.ShowTutorialPullRequestCreated, (x, y) => !x.Value && !y.Value)
                .ToProperty(this, x => x.ShowCreatePullRequest);

            // A null pull request clears the inlines; otherwise a random phrase is translated into
            // inlines by textProvider.
            Func<PullRequestModel, IObservable<InlineModel[]>> createInlines = pullRequest =>
            {
                if (pullRequest == null)
                    return Observable.Return(new InlineModel[0]);

                var happiness = happinesses[new Random().Next(happinesses.Count)];
                return textProvider.Translate(happiness, true);
            };

            // DistinctUntilChanged keeps the same pull request from rolling a new phrase; results
            // are applied on the UI thread.
            this.WhenAny(x => x.PullRequest, x => x.Value)
                .DistinctUntilChanged()
                .SelectMany(createInlines)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(inlines =>
                {
                    HappinessInlines = inlines;
                });


            // True while Create is idle and there are local commits that it would push.
            showWillSyncText = hasLocalCommits.CombineLatest(Create.IsExecuting, (hasCommits, isExecuting) => hasCommits && !isExecuting)
                .ToProperty(this, x => x.ShowWillSyncText);

            // Url follows the latest non-null pull request returned by Create.
            url = Create.Where(pr => pr != null).Select(pr => pr.HtmlUrl).ToProperty(this, x => x.Url);

            var canOpenInBrowser = this.WhenAny(x => x.Url, x => x.Value != null);
            // Enabled only once Url is non-null.
            OpenInBrowser = ReactiveCommand.CreateAsyncObservable(canOpenInBrowser, _ =>
            {
                browser.OpenUrl(Url);
                return Observable.Return(Unit.Default);
            });

            // Checks apply in order. Example: base "main" and compare "main" show the same-branch
            // message whatever the merge state. Otherwise an empty commit list wins over the merge
            // state. Nothing is shown until uniqueCommits has emitted.
            statusText = this.WhenAny(x => x.MergeState, x => x.Value)
                .CombineLatest(uniqueCommits,
                    this.WhenAny(x => x.Base.SelectedBranch.Name, x => x.Value),
                    this.WhenAny(x => x.CompareBranchName, x => x.Value),
                    (state, commits, baseName, compareName) =>
                    {
                        if (baseName == compareName)
                            return "The source and destination branches are the same.";
                        if (!commits.Any())
                            return "There aren't any commits to merge.";

                        switch (state)
                        {
                            case MergeState.Processing: return "Checking for conflicts.";
                            case MergeState.CanMerge: return "This pull request can be automatically merged.";
                            case MergeState.CannotMerge: return "Can't automatically merge this pull request.";
                        }
                        // Reached only for a MergeState value outside the three cases handled
                        // above.
                        return "";
                    })
                    .DistinctUntilChanged()
                    .ToProperty(this, x => x.StatusText);

            // Subscriptions registered through d are disposed when the view deactivates.
            this.WhenActivated(d =>
            {
                d(this.WhenAny(x => x.PullRequest, x => x.Value)
                    .DistinctUntilChanged()
                    .SelectMany(createInlines)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(inlines =>
                    {
                        HappinessInlines = inlines;
                    }));

                // The open pull requests and the upstream default branch only trigger a re-run;
                // the match itself depends on the compare branch name and the repository's current
                // list.
                d(Observable.CombineLatest(
                    this.WhenAny(x => x.CompareBranchName, x => x.Value),
                    this.WhenAny(x => x.Repository.OpenPullRequests, x => x.Value),
                    this.WhenAny(x => x.Repository.UpstreamDefaultBranch, x => x.Value),
                    (branch, y, z) => PullRequestForBranch(branch))
                    .DistinctUntilChanged()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(pr =>
                    {
                        PullRequest = pr;
                    }));

                // Failures from Create are shown as user errors rather than surfacing through the
                // command.
                d(Create.ThrownExceptions.SelectMany(ex =>
                    StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.CreatePullRequestFailed))
                    .Subscribe());

                // With exactly one unique commit, its message fills Title and Description.
                // Otherwise the humanized compare branch name is used. This overwrites whatever
                // was typed whenever the branch or the commit list changes.
                d(Observable.CombineLatest(
                    this.WhenAny(x => x.CompareBranchName, x => x.Value),
                    uniqueCommits,
                    (compare, commits) => commits.Count == 1 ? commits[0] : new CommitMessage(compare.Humanize()))
                    .DistinctUntilChanged()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(commitMessage =>
                    {
                        Title = commitMessage.Summary;
                        Description = commitMessage.Details;
                    }));
            });
        }

        /// <summary>
        /// Matches an open pull request whose compare repository is this repository and whose
        /// compare branch, after the last ':', equals branchName. For example, "owner:feature"
        /// matches "feature". It returns null for a null name or no match, which clears
        /// PullRequest.
        /// </summary>
        PullRequestModel PullRequestForBranch(string branchName)
        {
            if (branchName == null) return null;

            var pr = repository.OpenPullRequests.FirstOrDefault(x =>
            {
                return x.CompareRepositoryNameWithOwner == repository.NameWithOwner &&
                        x.CompareBranch.Split(':').LastOrDefault() == branchName;
            });

            if (pr != null)
            {
                log.Info("Found matching pull request #{0} - {1}", pr.Id, pr.CompareRepositoryNameWithOwner);
            }
            else
            {
                log.Info("No matching pull request found, clearing selection...");
            }

            return pr;
        }

        public string StatusText { get { return statusText.Value; } }

        public bool ShowPullRequestCreated { get { return showPullRequestCreated.Value; } }

        public bool ShowTutorialPullRequestCreated { get { return showTutorialPullRequestCreated.Value; } }

        public bool ShowCreatePullRequest { get { return showCreatePullRequest.Value; } }

        public bool ShowWillSyncText { get { return showWillSyncText.Value; } }

        public PullRequestModel PullRequest
        {
            get { return pullRequest; }
            // Private so that only the branch lookup and Refresh can change it; setting it raises
            // change notification for the WhenAny pipelines.
            private set { this.RaiseAndSetIfChanged(ref pullRequest, value); }
        }

        /// <summary>
        /// Re-runs the lookup immediately on the calling thread, for use when the open pull request
        /// list may be stale.
        /// </summary>
        public void Refresh()
        {
            PullRequest = PullRequestForBranch(CompareBranchName);
        }

        public Uri Url { get { return url.Value; } }

        /// <summary>
        /// The setter raises change notification so chains such as Repository.Head and
        /// Repository.OpenPullRequests re-evaluate.
        /// </summary>
        IRepositoryModel Repository
        {
            get { return repository; }
            set { this.RaiseAndSetIfChanged(ref repository, value); }
        }

        /// <summary>
        /// Produces at most one creation attempt. In a tutorial repository it returns a single null
        /// without touching git or the API. Otherwise it runs these steps in order: sync the
        /// compare branch, make sure the base branch is on the remote, then create the pull
        /// request.
        /// </summary>
        IObservable<PullRequest> CreateImpl()
        {
            if (Repository.IsTutorial) return Observable.Return<PullRequest>(null);

            var client = Repository.RepositoryHost.ApiClient;
            var compareBranch = CompareBranchName;

            // Looks up the tracking branch of the compare branch by name, taken once when Create
            // runs.
            var trackingBranch = gitClient.GetBranch(Repository, null, compareBranch)
                .SelectMany(branch => gitClient.GetTrackingBranch(Repository, branch))
                .ObserveOn(RxApp.MainThreadScheduler);

            // Syncs when the compare branch has no tracking branch or when the latest
            // hasLocalCommits value is true. Take(1) reads a single value, so this step waits
            // until hasLocalCommits has emitted.
            return trackingBranch
                // If we don't have a base commit to compare, we've got a brand new branch
                .CombineLatest(hasLocalCommits.Take(1),
                    (tracking, compareHasCommits) => tracking == null || compareHasCommits)
                .SelectMany(shouldSync => shouldSync ? syncCommand.ExecuteAsync(null) : Observable.Return(Unit.Default))
                .SelectMany(_ =>
                {
                    // A selected branch that already carries a remote name is used as its own
                    // tracking branch; otherwise its tracking branch is looked up.
                    var baseTracking = Base.SelectedBranch.RemoteName != null ?
                        Observable.Return(new TrackingBranch(Base.SelectedBranch)) :
                        gitClient.GetTrackingBranch(Repository, Base.SelectedBranch);

                    return baseTracking
                        .CombineLatest(baseHasLocalCommits.Take(1),
                            (baseTrackingBranch, baseHasCommits) =>
                            {
                                // A base branch with no tracking branch, or with local commits, is
                                // pushed first. Its tracking branch is then read again, with its
                                // result delayed by five seconds. Concat flattens whichever inner
                                // stream was chosen.
                                if (baseTrackingBranch == null || baseHasCommits)
                                {
                                    return gitClient.PushBranchToRemote(Repository, Base.SelectedBranch)
                                                    .ContinueAfter(() => gitClient.GetTrackingBranch(Repository, Base.SelectedBranch).Delay(TimeSpan.FromSeconds(5)));
                                }

                                return Observable.Return(baseTrackingBranch);
                            })
                        .Concat();
                })
                .SelectMany(baseBranch =>
                {
                    // The upstream path applies only when the repository is a fork and the base
                    // branch lives on the upstream remote.
                    var useFork = Repository.IsFork && baseBranch.RemoteName == Repository.UpstreamRemoteName;

                    // Defer delays the GetRepository call until something subscribes; for a fork,
                    // the parent repository becomes the destination.
                    IObservable<Octokit.Repository> upstreamRepository = Observable.Defer(() => client.GetRepository(Repository.Owner, Repository.Name));
                    if (useFork)
                    {
                        upstreamRepository = upstreamRepository.Select(repo => repo.Parent);
                    }

                    return upstreamRepository.SelectMany(destination =>
                    {
                        // For the fork path the compare ref gets an owner prefix. Example: Owner
                        // "me" and branch "fix" give "me:fix", while the non-fork path passes
                        // "fix" as is.
                        var baseRef = useFork ? String.Format(CultureInfo.InvariantCulture, "{0}:{1}", Repository.Owner, compareBranch) : compareBranch;
                        return client.CreatePullRequest(destination, Title, Description, baseBranch.ShortName, baseRef)
                            .Do(_ => {
                                if (useFork)
                                {
                                    // Counted only for pull requests opened against the upstream
                                    // repository.
                                    usageTracker.IncrementUpstreamPullRequestCount();
                                }
                            });
                    });
                })
                .CatchMissingRepositoryAndThrowUserError();
        }

        public string Title
        {
            get { return title; }
            set { this.RaiseAndSetIfChanged(ref title, value); }
        }

        public string Description
        {
            get { return description; }
            set { this.RaiseAndSetIfChanged(ref description, value); }
        }

        public IBranchSelectionViewModel Base { get; private set; }

        /// <summary>
        /// Read-only; it follows the repository head through the compareBranchName pipeline and is
        /// null while the head is missing or detached.
        /// </summary>
        public string CompareBranchName
        {
            get { return compareBranchName.Value; }
        }

        public ReactiveCommand<PullRequest> Create { get; private set; }

        public ReactiveCommand<Unit> OpenInBrowser { get; private set; }

        public ReactiveCommand<object> Cancel { get; private set; }

        public IEnumerable<InlineModel> HappinessInlines
        {
            get { return happinessInlines; }
            private set { this.RaiseAndSetIfChanged(ref happinessInlines, value); }
        }

        /// <summary>
        /// Starts as Processing and stays there until both branches and a non-detached head are
        /// known.
        /// </summary>
        public MergeState MergeState
        {
            get { return mergeState.Value; }
        }

        public ViewModelActivator Activator { get; private set; }
    }
}
