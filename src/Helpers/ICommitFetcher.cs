/*
 * Declares two ways to obtain a commit view model. One looks up a Sha within a repository and
 * returns an observable; the other wraps an existing commit model and returns the result directly.
 */
using System;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Models;
using GitHub.Services;
using GitHub.ViewModels;
using Splat;

namespace GitHub.Helpers
{
    public interface ICommitFetcher
    {
        IObservable<ICommitViewModel> GetCommitWithSha(IRepositoryModel model, Sha sha);

        ICommitViewModel CreateCommitViewModel(IRepositoryModel model, ICommitModel commit);
    }
}
