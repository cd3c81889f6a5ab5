namespace GitHub.ViewModels
{
    using NLog;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Reactive;
    using System.Reactive.Linq;
    using GitHub.Helpers;
    using GitHub.Models;
    using ReactiveUI;

    public class ChangesViewModel : ReactiveObject, IChangesViewModel
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        readonly ObservableAsPropertyHelper<bool> showCommitList;

        public ChangesViewModel(
            IRepositoryModel repository,
            INewCommitViewModel newCommitViewModel,
            IHistoryViewModel history,
            IGitClient gitClient,
            IInlineTextProvider textProvider,
            IAvatarProvider avatarProvider)
        {
            Ensure.ArgumentNotNull(repository, nameof(repository));
            Ensure.ArgumentNotNull(newCommitViewModel, nameof(newCommitViewModel));
            Ensure.ArgumentNotNull(gitClient, nameof(gitClient));
            Ensure.ArgumentNotNull(textProvider, nameof(textProvider));
            Ensure.ArgumentNotNull(avatarProvider, nameof(avatarProvider));
            Ensure.ArgumentNotNull(history, nameof(history));

            NewCommit = newCommitViewModel;
            History = history;

            // Refresh only reloads the new-commit files; failures are logged as warnings and the
            // command stays usable.
            Refresh = ReactiveCommand.CreateAsyncObservable(_ => NewCommit.RefreshFiles());

            Refresh.ThrownExceptions
                .Subscribe((Exception ex) => log.Warn("Error refreshing changes", ex));

            // WhenAnyObservable follows the CreateCommit of whatever NewCommit holds, switching if
            // the property changes.
            var commit = this.WhenAnyObservable(x => x.NewCommit.CreateCommit);
            // The file count is read at the moment a commit is created.
            var commitCount = commit.Select(_ => NewCommit.Files.Items.Count);

            // We don't allow a commit view with no commits in it. This would
            // happen if you selected a repo where you were up to date with 
            // master (no commits to push).
            showCommitList = commitCount.Select(x => x != 0).ToProperty(this, x => x.ShowCommitList);

            // This command does no work; the view reacts to its execution to switch screens.
            ShowNewCommitView = ReactiveCommand.CreateAsyncObservable(unused => Observable.Return(Unit.Default));
        }

        /// <summary>
        /// The History view.
        /// </summary>
        public IHistoryViewModel History { get; private set; }

        /// <summary>
        /// The NewCommit verb view.
        /// </summary>
        public INewCommitViewModel NewCommit { get; private set; }

        /// <summary>
        /// Tells us whether we're showing the commit list or the new commit view.
        /// </summary>
        public bool ShowCommitList => showCommitList.Value;

        /// <summary>
        /// Causes the UI to switch to show the new commit view.
        /// </summary>
        public ReactiveCommand<Unit> ShowNewCommitView { get; private set; }

        /// <summary>
        /// Refreshes both the New Commit tab and the Commit list.
        /// </summary>
        public ReactiveCommand<Unit> Refresh { get; private set; }
    }
}
