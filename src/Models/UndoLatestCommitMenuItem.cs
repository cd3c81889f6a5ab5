/*
 * Builds the "Undo most recent commit" menu item for a repository view. The command is enabled
 * only while a first unpublished commit exists. Running it resets the repository using that commit
 * with the parent flag set, refreshes the head on the main thread, and then puts the undone
 * commit's message back into the new-commit editor. Failures are shown to the user with the
 * commit's SHA and full message. The second Create overload takes the state, the reset function
 * and the completion action directly, so they can be supplied without a repository view or git
 * client.
 */
using System;
using GitHub.ViewModels;
using GitHub.Extensions;
using GitHub.Helpers;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;

namespace GitHub.Models
{
    public static class UndoLatestCommitMenuItem
    {
        public static MenuItem<ICommitModel> Create(IRepositoryViewModel repositoryViewModel, IGitClient gitClient)
        {
            Ensure.ArgumentNotNull(repositoryViewModel, "repositoryViewModel");
            Ensure.ArgumentNotNull(gitClient, "gitClient");

            var undoLatestCommitState = new UndoLatestCommitState(repositoryViewModel);
            var resetCommitFunc = GetResetCommitFunc(repositoryViewModel, gitClient);
            // After a successful undo, the commit's message is merged into whatever the user has
            // already typed, so neither text is lost.
            Action<ICommitModel> onUndoComplete = commit => repositoryViewModel.NewCommit.ConcatCommitMessages(commit.Message);

            return Create(undoLatestCommitState, resetCommitFunc, onUndoComplete);
        }

        public static MenuItem<ICommitModel> Create(IUndoLatestCommitState undoLatestCommitState, Func<ICommitModel, bool, IObservable<ICommitModel>> resetCommitFunc, Action<ICommitModel> onUndoComplete)
        {
            Ensure.ArgumentNotNull(undoLatestCommitState, "undoLatestCommitState");
            Ensure.ArgumentNotNull(onUndoComplete, "onUndoComplete");

            var undoCommitCommand = CreateUndoCommand(
                undoLatestCommitState,
                () => UndoLatestCommit(resetCommitFunc, undoLatestCommitState),
                onUndoComplete
            );
            var menuItem = new MenuItem<ICommitModel>("Undo most recent commit", undoCommitCommand);
            return menuItem;
        }

        static ReactiveCommand<ICommitModel> CreateUndoCommand(IUndoLatestCommitState undoLatestCommitState, Func<IObservable<ICommitModel>> asyncUndoFunc, Action<ICommitModel> undoCompleted)
        {
            // Take(1) ends each execution after the first reset result, so the command completes
            // after one reset.
            var undoCommitCommand = ReactiveCommand.CreateAsyncObservable(
                undoLatestCommitState.GetCanExecuteObservable(),
                _ => asyncUndoFunc().Take(1)
            );

            // Results go to the completion action. Errors arrive through ThrownExceptions, where
            // the SHA and message are read from the current state at the time of failure.
            undoCommitCommand.Subscribe(undoCompleted);
            undoCommitCommand.ThrownExceptions.Subscribe(ex =>
                    ex.ShowUserErrorMessage(ErrorType.CommitUndoFailed, undoLatestCommitState.GetFirstCommitSha(), undoLatestCommitState.GetFirstCommitMessage())
            );
            return undoCommitCommand;
        }

        static Func<ICommitModel, bool, IObservable<ICommitModel>> GetResetCommitFunc(IRepositoryViewModel repositoryViewModel, IGitClient gitClient)
        {
            return (commitToReset, useParent) =>
            {
                var resetCommitTask = gitClient.ResetToCommit(repositoryViewModel.Model, commitToReset, useParent)
                    .Select(_ => commitToReset)
                    .Take(1)
                    .PublishAsync();

                // The head refresh runs whether the reset succeeds or fails, because any error is
                // replaced by a Unit. It is moved onto ReactiveUI's main-thread scheduler before
                // RefreshHead is called.
                resetCommitTask.SelectUnit().Catch((Exception _) => Observable.Return(Unit.Default)).ObserveOn(RxApp.MainThreadScheduler)
                    .SelectMany(_ => repositoryViewModel.RefreshHead())
                    .Subscribe();

                return resetCommitTask;
            };
        }
        static string GetFirstCommitSha(this IUndoLatestCommitState undoLatestCommitState)
        {
            // Returns an empty string when there is no unpublished commit, so the error message
            // still has a value.
            return undoLatestCommitState.FirstUnpublishedCommit != null ? undoLatestCommitState.FirstUnpublishedCommit.Sha.FullSha : String.Empty;
        }

        static IObservable<bool> GetCanExecuteObservable(this IUndoLatestCommitState undoLatestCommitState)
        {
            return undoLatestCommitState.WhenAny(x => x.CanUndoFirstCommit, x => x.Value);
        }
        static string GetFirstCommitMessage(this IUndoLatestCommitState undoLatestCommitState)
        {
            // Returns an empty string when there is no unpublished commit, which matches the SHA
            // helper above.
            return undoLatestCommitState.FirstUnpublishedCommit != null ? undoLatestCommitState.FirstUnpublishedCommit.Message.FullMessage : String.Empty;
        }

        static IObservable<ICommitModel> UndoLatestCommit(Func<ICommitModel, bool, IObservable<ICommitModel>> resetFunc, IUndoLatestCommitState undoLatestCommitState)
        {
            var commitToReset = undoLatestCommitState.FirstUnpublishedCommit;
            // true is passed as the useParent flag of ResetToCommit. The reset function emits the
            // commit itself as its result, which onUndoComplete then uses.
            return resetFunc(commitToReset, true);
        }

        public static void ConcatCommitMessages(this INewCommitViewModel newCommitViewModel, CommitMessage currentCommit)
        {
            // If both title and description are empty, the undone commit's summary and details
            // fill them. Otherwise its full message is appended after a blank line. For the
            // description "wip" and the message "Fix bug", the description becomes "wip", a blank
            // line, then "Fix bug".
            if (newCommitViewModel.MessageTitle.IsNullOrEmpty() && newCommitViewModel.MessageDescription.IsNullOrEmpty())
            {
                newCommitViewModel.MessageTitle = currentCommit.Summary;
                newCommitViewModel.MessageDescription = currentCommit.Details;
            }
            else
            {
                newCommitViewModel.MessageDescription = newCommitViewModel.MessageDescription + Environment.NewLine + Environment.NewLine + currentCommit.FullMessage;
            }
        }
    }
}
