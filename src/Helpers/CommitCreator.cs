/*
 * Commits staged files to a repository and wraps the resulting commit in a CommitViewModel. Before
 * committing, any staged path that is a directory on disk stops the commit and raises a UserError
 * listing those paths. Otherwise the commit runs on an exclusive repository connection, usage
 * counters are bumped when it completes, and the caller's callback must emit before the commit is
 * passed on. The view model is then built after switching to the main thread scheduler.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Models;
using GitHub.RepositoryConnections;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.Helpers
{
    /// <summary>
    /// Creates commits in a repository and wraps them in <see cref="CommitViewModel"/>s.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICommitCreator))]
    public class CommitCreator : ICommitCreator
    {
        readonly IUsageTracker usageTracker;
        readonly ICommittedFileForklift committedFileForklift;
        readonly IHostAvatarProvider hostAvatar;
        readonly IInlineTextProvider inlineTextProvider;

        [ImportingConstructor]
        public CommitCreator(
            IUsageTracker usageTracker,
            ICommittedFileForklift committedFileForklift,
            IHostAvatarProvider hostAvatar,
            IInlineTextProvider inlineTextProvider
        )
        {
            Ensure.ArgumentNotNull(usageTracker, nameof(usageTracker));
            Ensure.ArgumentNotNull(committedFileForklift, "committedFileLoader");
            Ensure.ArgumentNotNull(hostAvatar, nameof(hostAvatar));
            Ensure.ArgumentNotNull(inlineTextProvider, nameof(inlineTextProvider));

            this.usageTracker = usageTracker;
            this.committedFileForklift = committedFileForklift;
            this.hostAvatar = hostAvatar;
            this.inlineTextProvider = inlineTextProvider;
        }

        public IObservable<ICommitViewModel> CreateCommit(
            IRepositoryModel repository,
            ICommitToCreate newCommit,
            Func<IObservable<Unit>> callback)
        {
            // Because ObserveOn comes before the Select steps, the avatar lookup and the view
            // model construction run on RxApp.MainThreadScheduler.
            return CreateCommit(newCommit, callback)
                .CatchMissingRepositoryAndThrowUserError()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(commit => new { commit, avatarProvider = hostAvatar.Get(repository) })
                .Select(x => (ICommitViewModel)new CommitViewModel(repository, x.commit, committedFileForklift, x.avatarProvider, inlineTextProvider));
        }

        IObservable<ICommitModel> CreateCommit(ICommitToCreate commitToCreate, Func<IObservable<Unit>> callback)
        {
            Ensure.ArgumentNotNull(commitToCreate, "CommitToCreate");

            // A staged path that exists as a directory is rejected here, while a path whose
            // attributes cannot be read counts as a file and passes.
            var modules = commitToCreate.Files
                .Where(x => IsDirectory(commitToCreate.Repository, x))
                .ToList();

            if (modules.Any())
            {
                // Paths are joined one per line, so sub/a and sub/b appear on two lines of the
                // message.
                var mstr = string.Join("\n", modules.Select(x => x.RelativePath).ToArray());
                var err = string.Format(CultureInfo.InvariantCulture, "Could not commit submodules:\n\n{0}\n\nAdd them as submodules from Git Shell or remove their .git folders to add them as a regular directories instead.", mstr);
                // Each emission of the user error observable maps to a null ICommitModel, so this
                // branch emits nulls instead of failing.
                return UserError.Throw(err)
                    .SelectMany(commit => Observable.Return((ICommitModel)null));
            }

            return commitToCreate.Repository.CreateExclusiveConnection(conn =>
            {
                // Checked before Commit runs, so the partial-commit counter reflects whether any
                // staged file was a PartialFileToStage.
                var hasPartialStage = commitToCreate.Files.Any(f => f is PartialFileToStage);
                // The commit is handed on only after callback() emits, and it is re-emitted once
                // for each value the callback emits; if the callback emits nothing, no commit
                // reaches the caller.
                return conn.Commit(commitToCreate.Files, commitToCreate.Message)
                    .Select(commit => new CommitModel(commit, true))
                    .Do(_ => { }, () =>
                    {
                        // This runs in the completion handler of Do, so the counters change only
                        // when the commit sequence completes, not when it errors.
                        usageTracker.IncrementCommitCount();

                        if (hasPartialStage)
                            usageTracker.IncrementPartialCommitCount();
                    })
                    .SelectMany(commit => callback().Select(_ => commit));
            });
        }

        static bool IsDirectory(IRepositoryModel repository, IStageable file)
        {
            try
            {
                var attr = File.GetAttributes(Path.Combine(repository.LocalWorkingDirectory, (file as IStageable).RelativePath));
                return attr.HasFlag(FileAttributes.Directory);
            }
            catch (Exception ex) when (ex is IOException || ex is NotSupportedException)
            {
                // Unreadable paths are treated as regular files, so they go on to the commit step.
                return false;
            }
        }
    }

}
