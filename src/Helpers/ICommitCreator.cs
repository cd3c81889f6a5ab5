/*
 * Declares commit creation from an ICommitToCreate with an observable-returning callback, yielding
 * a commit view model.
 */
using GitHub.ViewModels;
using System;
using System.Reactive;
using GitHub.Models;

namespace GitHub.Helpers
{
    public interface ICommitCreator
    {
        IObservable<ICommitViewModel> CreateCommit(IRepositoryModel repository, ICommitToCreate newCommit, Func<IObservable<Unit>> callback);
    }
}
