/*
 * Declares a ReactiveUI object that exposes synchronization and publishing state for a settable
 * branch. It also offers a Synchronize command whose ability to execute is supplied from outside,
 * and a fetch-and-fast-forward operation.
 */
using ReactiveUI;
using System;
using System.Reactive;
using GitHub.Models;

namespace GitHub.Api
{
    public interface IBranchSynchronizer : IReactiveObject
    {
        IObservable<Unit> SynchronizationComplete { get; }
        bool IsSynchronizing { get; }
        int SynchronizingProgress { get; }
        bool IsPublishing { get; }
        IOldBranchModel Branch { get; set; }
        ReactiveCommand<Unit> Synchronize { get; }
        void SetSynchronizeCommandCanExecute(IObservable<bool> canExecute);
        IObservable<Unit> FetchAndFastForward();
    }
}
