/*
 * A MEF-exported, shared factory that builds a new RepositoryViewModel on each call. It passes the
 * caller's repository, fetchers and activation signal together with the single IAppContext it
 * imported.
 */
using System;
using System.Reactive;
using GitHub.Helpers;
using GitHub.Models;
using System.ComponentModel.Composition;

namespace GitHub.ViewModels
{
    [Export(typeof(IRepositoryViewModelFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RepositoryViewModelFactory : IRepositoryViewModelFactory
    {
        readonly IAppContext appContext;
        [ImportingConstructor]
        public RepositoryViewModelFactory(IAppContext appContext)
        {
            Ensure.ArgumentNotNull(appContext, "appContext");

            this.appContext = appContext;
        }

        /// <summary>
        /// Every instance created here receives the same appContext.
        /// </summary>
        public IRepositoryViewModel CreateInstance(IRepositoryModel repository, ICommitFetcher commitFetcher, IBranchFetcher branchFetcher, IObservable<Unit> appBecameActive)
        {
            return new RepositoryViewModel(repository, commitFetcher, branchFetcher, appContext, appBecameActive);
        }
    }
}
