using System;
using System.ComponentModel.Composition;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Helpers;
using GitHub.Models;
using NLog;
using ReactiveUI;

namespace GitHub.Api
{
    /// <summary>
    /// Fetches the repository's remotes (and fast-forwards the current branch) every few
    /// minutes for as long as the result is subscribed, and yields after each fetch.
    /// </summary>
    [Export(typeof(IBackgroundFetcher))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BackgroundFetcher : IBackgroundFetcher
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        static readonly TimeSpan interval = TimeSpan.FromMinutes(5);

        public IObservable<Unit> StartAutomaticFetching(IRepositoryModel repository)
        {
            Ensure.ArgumentNotNull(repository, nameof(repository));

            return Observable.Interval(interval, RxApp.TaskpoolScheduler)
                .Where(_ => repository.HasLocal && repository.HasRemote && !repository.IsCloning && !repository.IsLostOnDisk)
                .Select(_ => repository.GitClient.FetchAndFastForward(repository)
                    .Catch<Unit, Exception>(ex =>
                    {
                        log.Warn("Background fetch of '" + repository.LocalWorkingDirectory + "' failed", ex);
                        return Observable.Empty<Unit>();
                    }))
                .Concat();
        }
    }
}
