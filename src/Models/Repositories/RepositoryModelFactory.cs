/*
 * Builds repository models from a clone on disk, a clone URL, or a repository returned by a host,
 * all sharing the injected app context. The disk case opens the repository through the repository
 * factory on the task pool, reads origin and the default branch, and disposes the repository
 * before handing back the model.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Reactive.Linq;
using GitHub.Api;
using GitHub.Extensions;
using GitHub.Primitives;
using GitHub.ViewModels;
using LibGit2Sharp;
using ReactiveUI;

namespace GitHub.Models.Repositories
{
    [Export(typeof(IRepositoryModelFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RepositoryModelFactory : IRepositoryModelFactory
    {
        readonly IAppContext appContext;
        readonly IRepositoryFactory repositoryFactory;

        [ImportingConstructor]
        public RepositoryModelFactory(IAppContext appContext, IRepositoryFactory repositoryFactory)
        {
            Ensure.ArgumentNotNull(appContext, nameof(appContext));
            Ensure.ArgumentNotNull(repositoryFactory, nameof(repositoryFactory));

            this.appContext = appContext;
            this.repositoryFactory = repositoryFactory;
        }

        /// <summary>
        /// A model of the clone on disk: named after its folder, with origin's URL (and the owner
        /// in it) and the default branch that origin has (else the current one).
        /// </summary>
        public IObservable<IRepositoryModel> GetLocalRepository(string gitDirectory, string workingDirectory)
        {
            Ensure.ArgumentNotNullOrEmptyString(gitDirectory, nameof(gitDirectory));
            Ensure.ArgumentNotNullOrEmptyString(workingDirectory, nameof(workingDirectory));

            // Observable.Start begins the work at once on the task pool and replays the single
            // model to every subscriber.
            return Observable.Start(() =>
            {
                // The repository is disposed before the model is returned, so the model holds no
                // open handle to it.
                using (var repository = repositoryFactory.CreateRepository(gitDirectory))
                {
                    var originUrl = repository.GetRemoteOriginUrl();
                    // No origin remote, or an empty URL, leaves both CloneUrl and Owner null.
                    var cloneUrl = string.IsNullOrEmpty(originUrl) ? null : new UriString(originUrl);
                    // Name comes from the working folder with trailing separators trimmed, so
                    // C:\src\app\ gives app.
                    var cached = new CachedRepository
                    {
                        LocalDotGitPath = gitDirectory,
                        LocalWorkingDirectory = workingDirectory,
                        Name = Path.GetFileName(workingDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)),
                        CloneUrl = cloneUrl,
                        Owner = cloneUrl == null ? null : cloneUrl.Owner,
                        DefaultBranch = GetDefaultBranch(repository)
                    };
                    // The cast lets Start infer IRepositoryModel as its result type.
                    return (IRepositoryModel)new RepositoryModel(cached, appContext);
                }
            }, RxApp.TaskpoolScheduler);
        }

        public IRepositoryModel CreateInstance(UriString cloneUrl)
        {
            Ensure.ArgumentNotNull(cloneUrl, nameof(cloneUrl));

            // Known only by URL, the model has no local paths or default branch.
            return new RepositoryModel(new CachedRepository
            {
                CloneUrl = cloneUrl,
                Name = cloneUrl.RepositoryName,
                Owner = cloneUrl.Owner
            }, appContext);
        }

        public IRepositoryModel CreateInstance(GitHubRepository hostedRepository, IRepositoryHost repositoryHost)
        {
            Ensure.ArgumentNotNull(hostedRepository, nameof(hostedRepository));

            return new RepositoryModel(hostedRepository, repositoryHost, appContext);
        }

        /// <summary>
        /// The branch that origin's HEAD names, else the current one.
        /// </summary>
        internal static string GetDefaultBranch(IRepository repository)
        {
            // Only a symbolic origin HEAD counts: one pointing at refs/remotes/origin/main yields
            // main, while a direct reference or any other target falls through.
            var originHead = repository.Refs["refs/remotes/origin/HEAD"] as SymbolicReference;
            if (originHead != null && originHead.TargetIdentifier.StartsWith("refs/remotes/origin/", StringComparison.Ordinal))
            {
                return originHead.TargetIdentifier.Substring("refs/remotes/origin/".Length);
            }
            // A detached HEAD has no branch name, so master is assumed.
            return repository.Info.IsHeadDetached ? "master" : repository.Head.FriendlyName;
        }
    }
}
