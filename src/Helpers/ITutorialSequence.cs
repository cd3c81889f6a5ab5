/*
 * Tutorial flow: Start yields an observable, and End takes the repository it finishes with.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Models;

namespace GitHub.Helpers
{
    public interface ITutorialSequence
    {
        IObservable<Unit> Start();
        IObservable<Unit> End(IRepositoryModel repository);
    }
}
