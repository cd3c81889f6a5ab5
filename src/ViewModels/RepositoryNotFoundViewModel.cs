/*
 * Backs the view for a tracked repository that can no longer be found, offering three actions:
 * locate it on disk, clone it again, or stop tracking it. One observable, following the current
 * Repository's IsLostOnDisk flag, feeds the IsLostOnDisk property and gates all three commands.
 * Browse opens a folder picker near the old location and adds the chosen folder to the source
 * list. The part is exported as shared, so a single instance is reused and its Repository is
 * assigned from outside.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Models;
using NLog;
using ReactiveUI;
using GitHub.UI;
using GitHub.IO;
using ReactiveUI.Xaml;

namespace GitHub.ViewModels
{
    [Export(typeof(IRepositoryNotFoundViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RepositoryNotFoundViewModel : ReactiveObject, IRepositoryNotFoundViewModel
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        readonly Lazy<IOperatingSystem> lazyOperatingSystem;
        readonly Lazy<IWindows> lazyWindows;
        readonly Lazy<IDashboardViewModel> dashboardViewModel;
        readonly ITrackedRepositories trackedRepositories;
        IRepositoryModel repository;
        public IRepositoryModel Repository
        {
            get { return repository; }
            set { this.RaiseAndSetIfChanged(ref repository, value); }
        }

        OptionsMenu optionsMenuViewModel;
        public OptionsMenu OptionsMenuViewModel
        {
            get { return optionsMenuViewModel; }
            private set { this.RaiseAndSetIfChanged(ref optionsMenuViewModel, value); }
        }

        readonly ObservableAsPropertyHelper<bool> isLostOnDisk;
        public bool IsLostOnDisk { get { return isLostOnDisk.Value; } }
        public ReactiveCommand<Unit> Browse { get; private set; }

        readonly ObservableAsPropertyHelper<bool> canCloneAgain;
        public bool CanCloneAgain { get { return canCloneAgain.Value; } }
        public ReactiveCommand<IRepositoryModel> CloneAgain { get; private set; }

        public ReactiveCommand<object> Remove { get; private set; }

        [ImportingConstructor]
        public RepositoryNotFoundViewModel(
            Lazy<IDashboardViewModel> dashboardVm,
            Lazy<IOperatingSystem> operatingSystem,
            Lazy<IWindows> windowsBridge,
            Helpers.ISourceList sourceList,
            ITrackedRepositories trackedRepos,
            IShellViewModel shellViewModel)
        {
            dashboardViewModel = dashboardVm;
            lazyOperatingSystem = operatingSystem;
            lazyWindows = windowsBridge;
            trackedRepositories = trackedRepos;

            // Switch drops the subscription to the previous repository's flag whenever Repository
            // changes. A null repository yields false, which disables the commands. Results are
            // observed on the main thread because they drive UI state.
            var where = this.WhenAny(x => x.Repository, x => x.Value)
                .Select(r => r != null ? r.WhenAny(x => x.IsLostOnDisk, x => x.Value) : Observable.Return(false))
                .Switch().ObserveOn(RxApp.MainThreadScheduler);

            isLostOnDisk = where.ToProperty(this, vm => vm.IsLostOnDisk, false);
            Browse = ReactiveCommand.CreateAsyncObservable(where, _ => Observable.Defer(async () =>
            {
                // The lazy services are resolved only when Browse first runs, not when the view
                // model is built.
                IOperatingSystem os = lazyOperatingSystem.Value;
                IWindows windows = lazyWindows.Value;
                string directory;

                try
                {
                    // The picker starts at the parent of the old working directory; for example, a
                    // repository last at C:\code\repo opens the picker at C:\code.
                    directory = os.GetParentDirectory(Repository.LocalWorkingDirectory);
                }
                catch (System.IO.DirectoryNotFoundException ex)
                {
                    // If the parent cannot be found, the picker starts on the desktop instead and
                    // the error is logged.
                    directory = os.Environment.DesktopPath;
                    log.Error("Error while getting the local working directories parent directory. Defaulting to the desktop path", ex);
                }

                var pickerResult = windows.BrowseForDirectory(directory, "Locate your repository.");

                // A cancelled picker adds nothing, but the command still completes normally.
                if (pickerResult.Success)
                {
                    await sourceList.AddRepositories(new[] { pickerResult.SelectedPath });
                }

                return Observable.Return(Unit.Default);
            }), RxApp.MainThreadScheduler);

            // Failures thrown while running Browse are shown to the user as a RepoAddFailed error.
            Browse.ThrownExceptions
                .SelectMany(ex => StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.RepoAddFailed))
                .Subscribe();

            // The nested WhenAny re-evaluates whenever Repository is replaced or its flags change.
            // CanCloneAgain is true only when the repository is both lost and has a remote. The
            // CloneAgain command itself is gated only by the lost-on-disk observable.
            canCloneAgain = this.WhenAny(x => x.Repository.IsLostOnDisk, x => x.Repository.HasRemote,
                (lost, hasRemote) => lost.Value && hasRemote.Value).ToProperty(this, vm => vm.CanCloneAgain);
            CloneAgain = ReactiveCommand.CreateAsyncObservable(where, _ => dashboardViewModel.Value.CloneAgain(Repository));

            Remove = ReactiveCommand.Create(where);
            // The inner Subscribe starts the removal; each invocation removes whatever Repository
            // is current at that moment.
            Remove.Subscribe(_ => trackedRepositories.Remove(Repository).Subscribe());

            OptionsMenuViewModel = new OptionsMenu(shellViewModel);
        }
    }
}
