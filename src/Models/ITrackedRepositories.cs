/*
 * Observable collection of tracked repositories. Merge and Remove change it,
 * FindExistingRepositoryModel looks up a matching entry, and ReloadFromCache, SaveToCache and
 * SaveAndReloadLocalsOnly sync it with storage. OnRepositoryRemoved publishes removed
 * repositories.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Extensions;
using ReactiveUI;

namespace GitHub.Models
{
    public interface ITrackedRepositories : IReactiveNotifyPropertyChanged
    {
        bool IsCloning { get; }

        IObservable<IRepositoryModel> Merge(IRepositoryModel repository);
        IRepositoryModel FindExistingRepositoryModel(IRepositoryModel repository);
        IObservable<Unit> Remove(IRepositoryModel repository);
        IReadOnlyReactiveList<IRepositoryModel> Repositories { get; }

        IObservable<Unit> ReloadFromCache();
        IObservable<Unit> SaveAndReloadLocalsOnly(IRepositoryHost repositoryHost);
        IObservable<Unit> SaveToCache();

        IObservable<IRepositoryModel> OnRepositoryRemoved { get; }
    }
}
