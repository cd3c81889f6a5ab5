using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using GitHub.Models;
using GitHub.ViewModels.ComparisonGraph;

namespace GitHub.Helpers
{
    /// <summary>
    /// Lists the commits from latest back to (not including) the merge base, or its whole
    /// history without one, newest first, and goes on with them.
    /// </summary>
    public class GetCommits<TRet> : IOperation<TRet>
    {
        const int maxCommits = 100;
        readonly Sha latest;
        readonly Optional<Sha> mergeBase;
        readonly Func<IEnumerable<ICommitModel>, IOperation<TRet>> next;

        public GetCommits(Sha latest, Optional<Sha> mergeBase, Func<IEnumerable<ICommitModel>, IOperation<TRet>> next)
        {
            this.latest = latest;
            this.mergeBase = mergeBase;
            this.next = next;
        }

        public IOperation<TRet2> SelectMany<TRet2>(Func<TRet, IOperation<TRet2>> transform)
        {
            return new GetCommits<TRet2>(latest, mergeBase, commits => next(commits).SelectMany(transform));
        }

        public IObservable<TRet> Run(IConcurrentRepositoryConnection connection)
        {
            var filter = new CommitFilter { Include = latest, Hide = mergeBase.Or(null) };
            return connection.FilterCommits(filter, maxCommits)
                .SelectMany(commits => next(commits).Run(connection));
        }
    }
}
