/*
 * Declares one lookup that resolves a branch by name within a repository model and delivers it as
 * an observable.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Primitives;
using ReactiveUI;
using GitHub.Models;

namespace GitHub.Helpers
{
    public interface IBranchFetcher
    {
        IObservable<IBranchModel> GetBranch(IRepositoryModel repository, string name);
    }
}
