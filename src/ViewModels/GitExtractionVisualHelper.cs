using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.PortableGit;
using GitHub.PortableGit.Helpers;
using NLog;
using ReactiveUI;

namespace GitHub.ViewModels
{
    /// <summary>
    /// Shared helper that extracts the bundled Git once per instance and writes the shell script
    /// and sets up the Git LFS filters after extraction completes.
    /// </summary>
    [Export(typeof(GitExtractionVisualHelper))]
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Observables are automatically disposed OnComplete")]
    public class GitExtractionVisualHelper
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        readonly IPortableGitManager pgit;
        readonly Lazy<IShellViewModel> shell;
        readonly IOperatingSystem os;
        readonly IGitHubShellSetupHelper shellSetupHelper;
        readonly IGitClient gitClient;
        /// <summary>
        /// A boxed integer used only as the lock object.
        /// </summary>
        readonly object sync = 42;
        volatile bool dialogShown;
        AsyncSubject<Unit> ret;

        [ImportingConstructor]
        public GitExtractionVisualHelper(Lazy<IShellViewModel> shell, IOperatingSystem os, IPortableGitManager portableGitManager, IGitHubShellSetupHelper shellSetupHelper, IGitClient gitClient)
        {
            Ensure.ArgumentNotNull(shell, "shell");
            Ensure.ArgumentNotNull(os, "os");
            Ensure.ArgumentNotNull(portableGitManager, "portableGitManager");
            Ensure.ArgumentNotNull(shellSetupHelper, "shellSetupHelper");
            Ensure.ArgumentNotNull(gitClient, "gitClient");

            this.shell = shell;
            this.os = os;
            this.pgit = portableGitManager;
            this.shellSetupHelper = shellSetupHelper;
            this.gitClient = gitClient;
        }

        /// <summary>
        /// Every caller gets the same AsyncSubject. It replays the last value and completion to
        /// late subscribers, so extraction starts at most once.
        /// </summary>
        public IObservable<Unit> EnsureExtracted()
        {
            lock (sync)
            {
                if (ret != null)
                    return ret;
                ret = new AsyncSubject<Unit>();
                if (pgit.IsExtracted())
                {
                    log.Info("Portable Git is already extracted");
                    ret.OnNext(Unit.Default);
                    ret.OnCompleted();
                }
                else
                {
                    // Extraction runs on the task pool so the lock and the caller return
                    // immediately; the subject completes only after the last progress value.
                    Observable.Start(() =>
                    {
                        log.Info("Attempting to extract Portable Git.");
                        // Published, so the progress dialog and the subject share one extraction.
                        var observable = pgit.ExtractGitIfNeeded().Publish();
                        ShowProgressDialog(observable);
                        observable
                            .SelectUnit()
                            .TakeLast(1)
                            .Multicast(ret)
                            .Connect();
                        observable.Connect();
                    }, RxApp.TaskpoolScheduler);
                }
                // The script is written and the Git LFS filters are set up on completion, whether
                // extraction was already done or had to run first; neither happens if extraction
                // errors. A failing LFS set-up (no git-lfs) is only logged.
                ret.Subscribe(_ => {}, () =>
                {
                    shellSetupHelper.WriteScriptIfNeeded();
                    gitClient.SetUpGlobalGitLfsFilters().Subscribe(_ => { }, ex => log.Warn("Could not set up the Git LFS filters", ex));
                });
                return ret;
            }
        }

        void ShowProgressDialog(IObservable<ProgressResult> progress)
        {
            // Guards against opening a second progress dialog if this is called again.
            if (dialogShown) return;
            dialogShown = true;
            shell.Value.ProgressDialog.Show(progress, "Please wait…", "Extracting Git. This might take a minute or two.").Subscribe();
        }
    }
}
