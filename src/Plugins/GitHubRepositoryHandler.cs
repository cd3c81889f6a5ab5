/*
 * When a repository that is not yet hosted is added, looks up its clone URL on a logged-in GitHub
 * or Enterprise host and, if the API returns it, updates the local model with the hosted data. The
 * request is started and subscribed to without being awaited, so OnRepositoryAdded returns at
 * once.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive.Linq;
using GitHub.Api;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.Primitives;
using GitHub.ViewModels;
using NLog;
using ReactiveUI;
using System.Diagnostics.CodeAnalysis;

namespace GitHub.Plugins
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IRepositoryHandler))]
    public class GitHubRepositoryHandler : IRepositoryHandler
    {
        readonly IRepositoryHosts repositoryHosts;
        readonly IAppContext appContext;

        [ImportingConstructor]
        public GitHubRepositoryHandler(IRepositoryHosts repositoryHosts, IAppContext appContext)
        {
            Ensure.ArgumentNotNull(repositoryHosts, nameof(repositoryHosts));
            Ensure.ArgumentNotNull(appContext, nameof(appContext));

            this.repositoryHosts = repositoryHosts;
            this.appContext = appContext;
        }

        public void OnRepositoryAdded(IRepositoryModel repository)
        {
            Ensure.ArgumentNotNull(repository, nameof(repository));

            // Already hosted models need no lookup, and without a clone URL there is nothing to
            // match a host against.
            if (repository.IsHosted || repository.CloneUrl == null)
                return;

            var host = repositoryHosts.GetHostForUrl(repository.CloneUrl);
            if (host != null && host.IsLoggedIn)
            {
                // Non-critical API failures become null and are filtered out, so a failed lookup
                // leaves the model unchanged. The update itself runs on the main thread.
                host.ApiClient.GetRepository(repository.CloneUrl)
                    .CatchNonCritical(Observable.Return<GitHubRepository>(null))
                    .WhereNotNull()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .SelectMany(repo => repository.Update(new RepositoryModel(repo, host, appContext)))
                    .Subscribe();
            }
        }
    }
}
