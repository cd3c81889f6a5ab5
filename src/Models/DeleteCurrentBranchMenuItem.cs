/*
 * Builds a menu item whose command deletes the repository's current branch. The first Create
 * derives a DeleteBranchState and a delete function from the repository view model and git client,
 * then passes both to the second Create. That overload wraps them in a ReactiveCommand gated by
 * the state's can-execute observable. The delete function takes one of two paths, tracked or
 * local. Each path may ask the user to confirm, checks out the default branch, deletes the local
 * branch and, for tracked branches, optionally the remote one. The head is refreshed afterwards,
 * and failures reach the user through the command's ThrownExceptions.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.Models {
    public static class DeleteCurrentBranchMenuItem {

        public static MenuItem<Unit> Create(IRepositoryViewModel repositoryViewModel, IGitClient gitClient) {
            Ensure.ArgumentNotNull(repositoryViewModel, "repositoryViewModel");
            Ensure.ArgumentNotNull(gitClient, "gitClient");

            var state = new DeleteBranchState(repositoryViewModel);
            var deleteBranchFunc = GetDeleteBranchFunc(repositoryViewModel, gitClient);

            return Create(state, deleteBranchFunc);
        }

        public static MenuItem<Unit> Create(DeleteBranchState deleteBranchState, Func<DeleteBranchState, IObservable<Unit>> deleteBranchFunc) {
            Ensure.ArgumentNotNull(deleteBranchState, nameof(deleteBranchState));
            var command = CreateCommand(deleteBranchState, deleteBranchFunc);
            return new MenuItem<Unit>(deleteBranchState.MenuItemLabel, command);
        }

        static ReactiveCommand<Unit> CreateCommand(DeleteBranchState deleteBranchState, Func<DeleteBranchState, IObservable<Unit>> asyncDeleteFunc) {
            var command = ReactiveCommand.CreateAsyncObservable(deleteBranchState.GetCanExecuteObservable(), 
                _ => asyncDeleteFunc(deleteBranchState).Take(1));
            
            // Any error from the delete sequence, including a failed checkout or delete, is shown
            // as BranchDeleteFailed rather than left unhandled.
            command.ThrownExceptions.Subscribe(ex => {
                StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.BranchDeleteFailed);
            });
            return command;
        }

        static Func<DeleteBranchState, IObservable<Unit>> GetDeleteBranchFunc(IRepositoryViewModel repositoryViewModel, IGitClient gitClient) {
            return state => {
                // A branch that tracks a remote gets the ahead-count check and the remote-delete
                // prompt; an untracked branch is only checked for being merged into the default
                // branch.
                var deleteFunc = state.CurrentBranch.IsTracking ? 
                    ConfirmAndDeleteRemoteBranch(repositoryViewModel.Model, state.CurrentBranch, gitClient) :
                    DeleteLocalBranch(repositoryViewModel.Model, state.CurrentBranch, gitClient);

                // The published sequence is subscribed here for the refresh and again by whoever
                // runs the returned observable, so errors still reach the command.
                var publishedExecute = deleteFunc.PublishAsync();
                publishedExecute
                    .Catch<Unit, Exception>(ex => {
                        // On failure the error is logged and swapped for a value, so RefreshHead
                        // still runs on this side; the caller's subscription sees the error
                        // itself.
                        log.Warn("Unable to delete current branch", ex);
                        return Observable.Return(Unit.Default);
                    })
                    .SelectMany(_ => repositoryViewModel.RefreshHead())
                    .Subscribe();

                return publishedExecute;
            };
        }

        static IObservable<Unit> ConfirmAndDeleteRemoteBranch(IRepositoryModel repository,
                IBranchModel currentBranch, IGitClient gitClient) {
            // With no known default branch the code falls back to "master", which becomes the
            // branch checked out before the delete.
            var defaultBranch = repository.DefaultBranch.ToOptional().Or("master");

            return repository
                .CreateConcurrentConnection(
                    conn => conn.GetAheadBehindCounts(currentBranch.Name))
                .Select(state => {
                    // For example, Ahead = 3 raises the unmerged-commits prompt with 3; only
                    // RetryOperation lets the deletion continue.
                    if (state.Ahead > 0) {
                        return UnmergedCommitsOnBranchUserError.Throw(state.Ahead)
                            .Select(result => result == RecoveryOptionResult.RetryOperation);
                    }

                    return Observable.Return(true);
                })
                .Switch()
                .Where(delete => delete)
                .SelectMany(_ => {
                    return DeleteRemoteBranchUserError.Throw(currentBranch.TrackedBranch.ShortName)
                        .SelectMany(result => {
                            // FailOperation cancels everything; RetryOperation also deletes the
                            // remote branch; any other result deletes only the local branch.
                            if (result == RecoveryOptionResult.FailOperation) {
                                return Observable.Return(Unit.Default);
                            }

                            var remoteDelete = result == RecoveryOptionResult.RetryOperation ?
                                gitClient.DeleteBranchFromRemote(repository, currentBranch.TrackedBranch) :
                                Observable.Return(Unit.Default);

                            // The default branch is checked out first because git refuses to
                            // delete the branch that is currently checked out; the remote delete
                            // comes last.
                            return gitClient.CheckoutBranch(repository, defaultBranch)
                                .ContinueAfter(() =>
                                    gitClient.DeleteBranch(repository, currentBranch.Name))
                                .ContinueAfter(() => remoteDelete);
                        });
                });
        }

        static IObservable<Unit> DeleteLocalBranch(IRepositoryModel repository,
                IBranchModel currentBranch, IGitClient gitClient) {
            var defaultBranch = repository.DefaultBranch.ToOptional().Or("master");

            return repository.CreateConcurrentConnection(
                    conn => conn.IsMerged(currentBranch.Name, defaultBranch))
                .SelectMany(isMerged => {
                    // An unmerged branch needs the user to answer RetryOperation; any other answer
                    // yields false and nothing is deleted.
                    if (!isMerged) {
                        return UnmergedCommitsOnBranchUserError.Throw()
                            .Select(result => result == RecoveryOptionResult.RetryOperation);
                    }

                    return Observable.Return(true);
                })
                .SelectMany(confirm => {
                    return confirm ?
                        gitClient.CheckoutBranch(repository, defaultBranch)
                            .ContinueAfter(() =>
                                gitClient.DeleteBranch(repository, currentBranch.Name)) :
                        Observable.Return(Unit.Default);
                });
        }

        static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
    }
}
