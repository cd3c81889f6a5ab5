/*
 * Adds local repositories to the tracked set and removes them, driven either by direct calls or by
 * path messages on the message bus. The repository discoverer resolves each path into a repository
 * model, which is merged into the tracked repositories, announced to the plugin manager and
 * selected in the source list, and then dashboard popups are hidden. A single path that is not a
 * repository opens the create-repository popover for that directory. A batch of paths skips
 * unresolved entries and shows an error only when none were added. The view models are Lazy and
 * are created on first use.
 */
using GitHub.Api;
using GitHub.UI;
using GitHub.ViewModels;
using NLog;

using ReactiveUI;
using ReactiveUI.Xaml;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.Plugins;
using GitHub.Primitives;
using GitHub.Services;

namespace GitHub.Services
{
    [Export(typeof(ISourceList))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SourceList : ISourceList
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly GitHub.Models.Repositories.IRepositoryModelFactory repositoryModelFactory;
        readonly GitHub.Models.ITrackedRepositories trackedRepositories;
        readonly IRepositoryDiscoverer repositoryDiscoverer;
        readonly Lazy<ISourceListViewModel> sourceListViewModel;
        readonly Lazy<IDashboardViewModel> dashboardViewModel;
        readonly Lazy<IAddOrCreatePopupViewModel> addOrCreatePopover;
        readonly IOperatingSystem operatingSystem;
        readonly IPluginManager pluginManager;

        [ImportingConstructor]
        public SourceList(
            GitHub.Models.Repositories.IRepositoryModelFactory repositoryModelFactory,
            GitHub.Models.ITrackedRepositories trackedRepositories,
            IRepositoryDiscoverer repositoryDiscoverer,
            Lazy<ISourceListViewModel> sourceListViewModel,
            Lazy<IAddOrCreatePopupViewModel> addOrCreatePopover,
            Lazy<IDashboardViewModel> dashboardViewModel,
            IOperatingSystem operatingSystem,
            IPluginManager pluginManager,
            IMessageBus messageBus)
        {
            Ensure.ArgumentNotNull(repositoryModelFactory, nameof(repositoryModelFactory));
            Ensure.ArgumentNotNull(trackedRepositories, nameof(trackedRepositories));
            Ensure.ArgumentNotNull(repositoryDiscoverer, nameof(repositoryDiscoverer));
            Ensure.ArgumentNotNull(sourceListViewModel, nameof(sourceListViewModel));
            Ensure.ArgumentNotNull(addOrCreatePopover, nameof(addOrCreatePopover));
            Ensure.ArgumentNotNull(dashboardViewModel, nameof(dashboardViewModel));
            Ensure.ArgumentNotNull(operatingSystem, nameof(operatingSystem));
            Ensure.ArgumentNotNull(pluginManager, nameof(pluginManager));
            Ensure.ArgumentNotNull(messageBus, nameof(messageBus));

            this.repositoryModelFactory = repositoryModelFactory;
            this.trackedRepositories = trackedRepositories;
            this.sourceListViewModel = sourceListViewModel;
            this.repositoryDiscoverer = repositoryDiscoverer;
            this.operatingSystem = operatingSystem;
            this.pluginManager = pluginManager;
            this.dashboardViewModel = dashboardViewModel;
            this.addOrCreatePopover = addOrCreatePopover;

            // Each message starts its own batch, and SelectMany lets several batches run at the
            // same time.
            messageBus.Listen<ICollection<string>>("RepositoriesToAdd")
                .SelectMany(AddRepositories)
                .Subscribe();

            // Null or empty paths are dropped here. Any other path takes the single-path route, so
            // a path that is not a repository opens the create popover.
            messageBus.Listen<string>("RepositoryToOpen")
                .Where(x => !string.IsNullOrEmpty(x))
                .SelectMany(AddRepository)
                .Subscribe();
        }

        public bool IsPathGitRepository(string path)
        {
            return repositoryDiscoverer.Discover(path).Resolved;
        }

        public IObservable<Unit> AddRepository(string path)
        {
            // Defer postpones discovery until subscription, so each subscription discovers the
            // path again.
            return Observable.Defer(() =>
            {
                var location = repositoryDiscoverer.Discover(path);

                if (location.Resolved)
                {
                    // SelectMany(AddRepository) binds to the IRepositoryModel overload, which
                    // continues with merge, selection and popup hiding.
                    return repositoryModelFactory.GetLocalRepository(location.DotGitPath, location.WorkingDirectory)
                        .SelectMany(AddRepository)
                        .SelectUnit();
                }
                else
                {
                    return OpenCreatePopover(path);
                }
            });
        }

        public IObservable<Unit> AddRepository(GitHub.Models.IRepositoryModel repository)
        {
            // x, the value emitted by Merge, is what the plugins and the selection receive, not
            // the repository argument itself. Popups are hidden only after this chain.
            return trackedRepositories.Merge(repository)
                .Do(x =>
                {
                    pluginManager.OnRepositoryAdded(x);
                    sourceListViewModel.Value.SelectRepository(x);
                })
                .ContinueAfter(() => dashboardViewModel.Value.HidePopups.ExecuteAsync(null))
                .AsCompletion();
        }

        public IObservable<Unit> RemoveRepository(GitHub.Models.IRepositoryModel repository)
        {
            return trackedRepositories.Remove(repository)
                .ContinueAfter(() => dashboardViewModel.Value.HidePopups.ExecuteAsync(null))
                .AsCompletion();
        }

        public IObservable<Unit> AddRepositories(ICollection<string> directories)
        {
            // An empty collection completes at once with one Unit and shows no error.
            if (!directories.Any()) return Observable.Return(Unit.Default);

            // One path goes through the single-path route, so it may open the create popover. With
            // two or more paths, unresolved entries are simply skipped.
            if (directories.Count == 1)
            {
                var path = directories.ElementAt(0);
                return AddRepository(path);
            }

            return directories.ToObservable()
                .Select(repositoryDiscoverer.Discover)
                .Where(result => result.Resolved)
                .SelectMany(x => repositoryModelFactory.GetLocalRepository(x.DotGitPath, x.WorkingDirectory)
                    .Catch((Exception ex) =>
                    {
                        log.Warn("Failed to add RepositoryModel", ex);
                        return Observable.Empty<GitHub.Models.IRepositoryModel>();
                    }))
                .WhereNotNull()
                .SelectMany(trackedRepositories.Merge)
                .Do(pluginManager.OnRepositoryAdded)
                .Scan((GitHub.Models.IRepositoryModel)null, (previousRepository, nextRepository) =>
                {
                    if (previousRepository == null)
                    {
                        sourceListViewModel.Value.SelectRepository(nextRepository);
                    }
                    return nextRepository;
                })
                .Count()
                .SelectMany(repositoriesAdded =>
                {
                    // Zero means no path became a tracked repository, so the drop error is shown.
                    // Otherwise CancelOperation is returned and nothing is displayed.
                    return (repositoriesAdded == 0) ?
                        GitHub.Extensions.StandardUserErrors.ShowUserErrorMessage(ErrorType.CannotDropFolder) :
                        Observable.Return(RecoveryOptionResult.CancelOperation);
                })
                .SelectUnit();
        }

        IObservable<Unit> OpenCreatePopover(string path)
        {
            var addOrCreate = addOrCreatePopover.Value;
            var createRepoView = addOrCreate.CreateRepositoryViewModel;

            var directory = operatingSystem.GetDirectory(path);

            // The create view is reset first. The dropped directory is handed to it only once the
            // reset completes, and then the popover is shown on its create tab.
            return Observable.Defer(() => addOrCreate.ResetCreateRepositoryViewCommand.ExecuteAsync(null)).Do(x => { }, () =>
            {
                createRepoView.DropDirectory(directory);
            })
            .ContinueAfter(() => addOrCreate.ShowWithCreateTabCommand.ExecuteAsync(null))
            .AsCompletion();
        }
    }
}
