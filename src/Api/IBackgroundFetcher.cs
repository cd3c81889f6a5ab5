/*
 * Declares one method that takes a repository model and returns a Unit observable, which signals
 * without carrying data.
 */
using System;
using GitHub.Primitives;
using System.Reactive;
using GitHub.Models;

namespace GitHub.Api
{
    public interface IBackgroundFetcher
    {
        IObservable<Unit> StartAutomaticFetching(IRepositoryModel repository);
    }
}
