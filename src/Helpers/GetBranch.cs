using System;
using System.Reactive.Linq;
using GitHub.Models;
using GitHub.ViewModels.ComparisonGraph;

namespace GitHub.Helpers
{
    /// <summary>
    /// Looks up a branch (a local one, or with a remote name a remote one) and goes on with it,
    /// or with none when the repository doesn't have it.
    /// </summary>
    public class GetBranch<TRet> : IOperation<TRet>
    {
        readonly string remoteName;
        readonly string branchName;
        readonly Func<Optional<IBranchModel>, IOperation<TRet>> next;

        public GetBranch(string branchName, Func<Optional<IBranchModel>, IOperation<TRet>> next)
            : this(null, branchName, next)
        {
        }

        public GetBranch(string remoteName, string branchName, Func<Optional<IBranchModel>, IOperation<TRet>> next)
        {
            this.remoteName = remoteName;
            this.branchName = branchName;
            this.next = next;
        }

        public IOperation<TRet2> SelectMany<TRet2>(Func<TRet, IOperation<TRet2>> transform)
        {
            return new GetBranch<TRet2>(remoteName, branchName, branch => next(branch).SelectMany(transform));
        }

        public IObservable<TRet> Run(IConcurrentRepositoryConnection connection)
        {
            return connection.GetBranch(remoteName, branchName)
                .Select(branch => new Optional<IBranchModel>(branch))
                .Catch<Optional<IBranchModel>, BranchDoesNotExistException>(_ => Observable.Return(Optional.None<IBranchModel>()))
                .SelectMany(branch => next(branch).Run(connection));
        }
    }
}
