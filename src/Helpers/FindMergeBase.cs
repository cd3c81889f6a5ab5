using System;
using System.Reactive.Linq;
using GitHub.ViewModels.ComparisonGraph;

namespace GitHub.Helpers
{
    /// <summary>
    /// Finds the best common ancestor of two commits and goes on with its sha, or with none when
    /// the histories share no commit.
    /// </summary>
    public class FindMergeBase<TRet> : IOperation<TRet>
    {
        readonly Sha a;
        readonly Sha b;
        readonly Func<Optional<Sha>, IOperation<TRet>> next;

        public FindMergeBase(Sha a, Sha b, Func<Optional<Sha>, IOperation<TRet>> next)
        {
            this.a = a;
            this.b = b;
            this.next = next;
        }

        public IOperation<TRet2> SelectMany<TRet2>(Func<TRet, IOperation<TRet2>> transform)
        {
            return new FindMergeBase<TRet2>(a, b, sha => next(sha).SelectMany(transform));
        }

        public IObservable<TRet> Run(IConcurrentRepositoryConnection connection)
        {
            return connection.FindMergeBase(a, b)
                .SelectMany(commit => next(commit == null ? null : commit.Sha).Run(connection));
        }
    }
}
