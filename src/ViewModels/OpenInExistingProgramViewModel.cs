/*
 * Exposes commands and properties that let a view open the current repository in Visual Studio or
 * Atom. RefreshSolutions collects the .sln paths from the head commit's tree on a background
 * thread and keeps those that exist on disk. It then replaces AvailableSolutions on the main
 * thread, and the list's count drives CanOpenInVisualStudio, ShowListSelector and the Visual
 * Studio tooltip. A popup choice is held in SelectedSolutionViewModelImmediate until Accept copies
 * it into SelectedSolutionViewModel. That change launches Visual Studio on a background thread and
 * closes the popup. Repository must be set before RefreshSolutions or the open commands run,
 * because they dereference it directly.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.Models;
using NLog;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public class OpenInExistingProgramViewModel : ReactiveObject, IOpenInExistingProgramViewModel
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly IExternalProgramLauncher externalProgramLauncher;
        readonly IOperatingSystem operatingSystem;

        /// <summary>
        /// Takes a VisualStudioSolution as its parameter and is never bound directly; it runs
        /// whenever SelectedSolutionViewModel changes to a non-null value.
        /// </summary>
        readonly ReactiveCommand<Unit> openInVisualStudioWithPathCommand;
        readonly ObservableAsPropertyHelper<bool> showListSelector;
        public bool ShowListSelector { get { return showListSelector.Value; } }

        IRepositoryModel repository;
        public IRepositoryModel Repository
        {
            get { return repository; }
            set { this.RaiseAndSetIfChanged(ref repository, value); }
        }
        public ReactiveCommand<Unit> OpenInAtomCommand { get; private set; }
        public ReactiveCommand<Unit> OpenDefaultSolutionInVisualStudioCommand { get; private set; }

        bool isPopupVisible;
        public bool IsPopupVisible
        {
            get { return isPopupVisible; }
            set { this.RaiseAndSetIfChanged(ref isPopupVisible, value); }
        }

        readonly ReactiveList<VisualStudioSolution> availableSolutions;
        public ReactiveList<VisualStudioSolution> AvailableSolutions
        {
            get { return availableSolutions; }
        }

        VisualStudioSolution selectedSolutionViewModel;
        public VisualStudioSolution SelectedSolutionViewModel
        {
            get { return selectedSolutionViewModel; }
            private set { this.RaiseAndSetIfChanged(ref selectedSolutionViewModel, value); }
        }

        /// <summary>
        /// The pending choice in the popup list; Accept commits it to SelectedSolutionViewModel, so
        /// moving through the list launches nothing.
        /// </summary>
        VisualStudioSolution selectedSolutionViewModelImmediate;
        public VisualStudioSolution SelectedSolutionViewModelImmediate
        {
            get { return selectedSolutionViewModelImmediate; }
            set { this.RaiseAndSetIfChanged(ref selectedSolutionViewModelImmediate, value); }
        }

        public ReactiveCommand<Unit> RefreshSolutions { get; private set; }

        readonly ObservableAsPropertyHelper<bool> canOpenInVisualStudio;
        public bool CanOpenInVisualStudio => canOpenInVisualStudio.Value;

        readonly ObservableAsPropertyHelper<bool> canOpenInAtom;
        public bool CanOpenInAtom => canOpenInAtom.Value;

        readonly ObservableAsPropertyHelper<string> visualStudioTooltip;
        public string VisualStudioTooltip => visualStudioTooltip.Value;

        readonly ObservableAsPropertyHelper<string> atomToolTip;
        public string AtomToolTip => atomToolTip.Value;
        public ReactiveCommand<Unit> Accept { get; private set; }

        [ImportingConstructor]
        public OpenInExistingProgramViewModel(IExternalProgramLauncher externalProgramLauncher, IOperatingSystem operatingSystem)
        {
            this.externalProgramLauncher = externalProgramLauncher;
            this.operatingSystem = operatingSystem;

            availableSolutions = new ReactiveList<VisualStudioSolution>();
            // If Visual Studio is not installed, this completes at once and leaves
            // AvailableSolutions untouched. Defer makes the tree scan read Repository when each
            // execution subscribes, not when the command is built.
            RefreshSolutions = ReactiveCommand.CreateAsyncObservable(_ =>
            {
                bool isVisualStudioInstalled = externalProgramLauncher.IsVisualStudioInstalled();
                if (!isVisualStudioInstalled)
                    return Observable.Return(Unit.Default);

                // This stream will load our solution files
                return Observable.Defer(() => GetSolutionsInRepository()
                        .Select(file => new VisualStudioSolution(file, Repository.LocalWorkingDirectory))
                        .Where(solution => operatingSystem.FileExists(solution.FullName))
                        .ToList())
                    .Benchmark(log, "load solution files at " + Repository.LocalWorkingDirectory)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(items =>
                    {
                        // Runs on the main thread because the list is bound to the UI and its
                        // CountChanged feeds the properties built below.
                        AvailableSolutions.Clear();
                        foreach (var item in items)
                            AvailableSolutions.Add(item);
                    })
                    .AsCompletion();
            }, RxApp.TaskpoolScheduler);

            // In theory, you could just install a Visual Studio solution handler.
            // However, if you have VS Express installed, just check Visual Studio.
            var solutionCount = CanLaunchVisualStudio()
                .SelectMany(installed => !installed
                    ? Observable.Return(0)
                    : AvailableSolutions.CountChanged.StartWith(0));
            // Holds 0 when Visual Studio is missing; otherwise it starts at 0 and follows the list
            // count. With 1 solution, CanOpenInVisualStudio is true, ShowListSelector is false and
            // the tooltip names the file; with 3 solutions, the selector shows and the tooltip is
            // generic.
            var solutions = solutionCount.Select(x => x > 0);

            canOpenInVisualStudio = solutions.ToProperty(this, vm => vm.CanOpenInVisualStudio, false);
            showListSelector = solutionCount.Select(x => x > 1).ToProperty(this, vm => vm.ShowListSelector, false);

            // This observable is true iff there available solutions are one.
            var hasOnlyOneSolution = solutionCount.Select(count => count == 1);
            // AvailableSolutions.FirstOrDefault is read when the count changes, so with exactly
            // one solution the tooltip names that solution.
            visualStudioTooltip = hasOnlyOneSolution
                .Select(hasOneSolution => hasOneSolution ? AvailableSolutions.FirstOrDefault() : null)
                .Select(MapSolutionToToolTip)
                .ToProperty(this, vm => vm.VisualStudioTooltip, (string)null);

            // Null repositories are skipped, so the tooltip stays null until a repository is
            // assigned.
            atomToolTip = this.WhenAny(vm => vm.Repository, x => x.Value)
                .WhereNotNull()
                .Select(repo => string.Format(CultureInfo.InvariantCulture, "Open '{0}' in Atom", repo.LocalWorkingDirectory))
                .ToProperty(this, vm => vm.AtomToolTip, (string)null);

            // register open in visual studio commands, who can execute and what will happen when invoked
            openInVisualStudioWithPathCommand = ReactiveCommand.CreateAsyncObservable(solutions, OpenInVisualStudio);

            // handle error state for open in vs command
            openInVisualStudioWithPathCommand.ThrownExceptions.Subscribe(ex =>
                StandardUserErrors
                    .ShowUserErrorMessage(ex, ErrorType.VisualStudioLaunchFailed)
                    .Subscribe()
            );

            // register atom commands.
            canOpenInAtom = CanOpenInAtomObs().ToProperty(this, x => x.CanOpenInAtom, false);

            // A second, separate stream for the command's can-execute; it checks whether Atom is
            // installed at construction time.
            var canOpenInAtomExec = CanOpenInAtomObs();
            // Reads Repository when the command executes.
            OpenInAtomCommand = ReactiveCommand.CreateAsyncObservable(canOpenInAtomExec, _ => externalProgramLauncher.OpenInAtom(Repository.LocalWorkingDirectory));

            // handle error state for open in atom command
            OpenInAtomCommand.ThrownExceptions.Subscribe(ex =>
                StandardUserErrors
                    .ShowUserErrorMessage(ex, ErrorType.AtomLaunchFailed)
                    .Subscribe()
            );
            // Opens the first listed solution; its can-execute is the count > 0 stream, so the
            // list is non-empty whenever it is enabled.
            OpenDefaultSolutionInVisualStudioCommand = ReactiveCommand.CreateAsyncObservable(solutions, _ =>
            {
                var solutionFile = AvailableSolutions.FirstOrDefault();
                return OpenInVisualStudio(solutionFile);
            });
            // handle error state for open in vs command
            OpenDefaultSolutionInVisualStudioCommand.ThrownExceptions.Subscribe(ex => StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.VisualStudioLaunchFailed).Subscribe());

            // Commits the pending choice only if one exists, then clears it and hides the popup
            // either way. Accepting the solution that is already selected changes nothing, so
            // Visual Studio is not relaunched.
            Accept = ReactiveCommand.CreateAsyncObservable(_ =>
            {
                if (SelectedSolutionViewModelImmediate != null)
                {
                    SelectedSolutionViewModel = SelectedSolutionViewModelImmediate;
                }
                SelectedSolutionViewModelImmediate = null;
                IsPopupVisible = false;
                return Observable.Return(Unit.Default);
            });

            // WhenAny emits the current value on subscription; the launch path drops the initial
            // null, while the close path hides the popup once at construction. Switch drops the
            // result of an earlier launch when a newer selection arrives.
            var selectedSolution = this.WhenAny(vm => vm.SelectedSolutionViewModel, x => x.Value);

            // Open the selected solution on a background thread
            selectedSolution.ObserveOn(RxApp.TaskpoolScheduler).WhereNotNull()
                .Select(solution => openInVisualStudioWithPathCommand.ExecuteAsync(solution))
                .Switch().Subscribe();

            // Close popup on main thread after open
            selectedSolution
                .ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ =>
                {
                    // Also resets the pending choice, so the next popup opens with nothing
                    // selected.
                    IsPopupVisible = false;
                    SelectedSolutionViewModelImmediate = null;
                });
        }

        /// <summary>
        /// The parameter is typed object because it arrives as a command parameter. The file is
        /// checked again because it may have been removed since the last refresh; a missing file is
        /// logged and the method completes without launching anything.
        /// </summary>
        IObservable<Unit> OpenInVisualStudio(object solutionFile)
        {
            Ensure.ArgumentNotNull(solutionFile, "relativePathObject");
            var solution = solutionFile as VisualStudioSolution;
            if (!operatingSystem.FileExists(solution.FullName))
            {
                log.Warn(CultureInfo.InvariantCulture, "Attempting to launch solution which does not exist on disk: {0}", solution.RelativePath);
                return Observable.Return(Unit.Default);
            }
            return externalProgramLauncher.OpenInVisualStudio(solution.FullName);
        }

        /// <summary>
        /// Emits one value computed at call time, so a later installation is not picked up by
        /// streams built from it.
        /// </summary>
        IObservable<bool> CanLaunchVisualStudio()
        {
            return Observable.Return(externalProgramLauncher.IsVisualStudioInstalled());
        }

        /// <summary>
        /// Yields nothing while cloning or when the working directory is absent. Otherwise it keeps
        /// committed tree paths ending in .sln in any case; for example, src/App.SLN matches. Files
        /// not in the head commit are not found.
        /// </summary>
        IObservable<string> GetSolutionsInRepository()
        {
            if (Repository.IsCloning)
                return Observable.Empty<string>();

            if (!operatingSystem.DirectoryExists(Repository.LocalWorkingDirectory))
                return Observable.Empty<string>();

            return LoadPathsInTree(Repository.Head.TipSha, Repository)
                .Where(x => x.EndsWith(".sln", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A null sha yields an empty stream instead of opening a connection.
        /// </summary>
        static IObservable<string> LoadPathsInTree(Sha sha, IRepositoryModel repository)
        {
            if (sha == null)
                return Observable.Empty<string>();

            return repository.CreateConcurrentConnection(conn => conn.GetPathsInCommitTree(sha));
        }

        /// <summary>
        /// Emits false for good if Atom is not installed at call time. Otherwise it tracks
        /// Repository, emitting false for null and, for a repository, true while IsLostOnDisk is
        /// false.
        /// </summary>
        IObservable<bool> CanOpenInAtomObs()
        {
            if (!externalProgramLauncher.IsAtomInstalled())
                return Observable.Return(false);

            return this.WhenAny(vm => vm.Repository, x => x.Value)
                .SelectMany(repo => repo != null
                    ? repo.WhenAny(y => y.IsLostOnDisk, z => !z.Value)
                    : Observable.Return(false));
        }

        /// <summary>
        /// Null means zero or several solutions, which gives the generic text. Otherwise only the
        /// file name is shown: a FullName of C:\r\src\App.sln gives "Open 'App.sln' in Visual
        /// Studio".
        /// </summary>
        static string MapSolutionToToolTip(VisualStudioSolution arg)
        {
            if (arg == null)
            {
                return "Open solution file in Visual Studio";
            }
            var fileName = Path.GetFileName(arg.FullName);
            string fileAttribution = string.Format(CultureInfo.CurrentCulture, "Open '{0}' in Visual Studio", fileName);
            return fileAttribution;
        }
    }
}
