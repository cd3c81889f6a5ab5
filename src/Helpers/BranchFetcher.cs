using System;
using System.ComponentModel.Composition;
using GitHub.Models;

namespace GitHub.Helpers
{
    [Export(typeof(IBranchFetcher))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BranchFetcher : IBranchFetcher
    {
        /// <summary>
        /// The local branch of that name; a branch the repository lacks is a
        /// BranchDoesNotExistException.
        /// </summary>
        public IObservable<IBranchModel> GetBranch(IRepositoryModel repository, string name)
        {
            Ensure.ArgumentNotNull(repository, nameof(repository));
            Ensure.ArgumentNotNullOrEmptyString(name, nameof(name));

            return repository.CreateConcurrentConnection(conn => conn.GetBranch(null, name, repository.DefaultBranch));
        }
    }
}
