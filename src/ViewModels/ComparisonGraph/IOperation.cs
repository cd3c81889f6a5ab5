/*
 * Composable operation: SelectMany chains a follow-up built from its result, and Run executes it
 * on a connection as an observable.
 */
using System;
using GitHub.Models;
using GitHub.Api;
using System.Reactive.Linq;

namespace GitHub.ViewModels.ComparisonGraph
{
    public interface IOperation<TRet>
    {
        IOperation<TRet2> SelectMany<TRet2>(Func<TRet, IOperation<TRet2>> transform);
        IObservable<TRet> Run(IConcurrentRepositoryConnection connection);
    }
}
