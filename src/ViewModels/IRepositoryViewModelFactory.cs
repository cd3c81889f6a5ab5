/*
 * Creates a repository view model from a repository model, commit and branch fetchers, and an
 * observable that signals when the app becomes active.
 */
using System;
using System.Reactive;
using GitHub.Helpers;
using GitHub.Models;

namespace GitHub.ViewModels
{
    public interface IRepositoryViewModelFactory
    {
        IRepositoryViewModel CreateInstance(IRepositoryModel repository,
            ICommitFetcher commitFetcher,
            IBranchFetcher branchFetcher,
            IObservable<Unit> appBecameActive);
    }
}
