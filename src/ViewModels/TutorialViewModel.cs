/*
 * Drives a tutorial shown in a CefSharp browser. It keeps popup visibility, height and target as
 * bindable state and turns app events into named notifications for page script. UpdateHeight and
 * UpdatePopupTarget feed subjects that back the Height and Target properties. RegisterForTrigger
 * maps a trigger name to one of the injected event streams and reports that stream's first firing
 * on TriggerFired. MakeLocalChanges writes a file inside the repository working directory and then
 * shows the uncommitted changes. Cancel, Quit and Complete all end the tutorial by setting flags
 * on the UI thread.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using CefSharp;
using GitHub.Helpers;
using NLog;
using ReactiveUI;

namespace GitHub.ViewModels
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class TutorialViewModel : ReactiveObject, ITutorialViewModel
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        bool isPopupVisible;
        bool isActive;
        bool isEnded;

        readonly ObservableAsPropertyHelper<double> heightObs;
        readonly ObservableAsPropertyHelper<string> targetObs;
        readonly IRepositoryViewModel repositoryViewModel;
        readonly IObservable<Unit> branchButtonClicked;
        readonly IObservable<Unit> branchCreated;
        readonly IObservable<Unit> commitCreated;
        readonly IObservable<Unit> prButtonClicked;
        readonly IObservable<Unit> prCreated;
        readonly Subject<double> heightSubject = new Subject<double>();
        readonly Subject<string> targetSubject = new Subject<string>();
        readonly Subject<string> triggerFired = new Subject<string>();

        public TutorialViewModel(
            IRepositoryViewModel repositoryViewModel,
            IUsageTracker usageTracker,
            IObservable<Unit> branchButtonClicked,
            IObservable<Unit> branchCreated,
            IObservable<Unit> commitCreated,
            IObservable<Unit> prButtonClicked,
            IObservable<Unit> prCreated)
        {
            this.repositoryViewModel = repositoryViewModel;
            this.branchButtonClicked = branchButtonClicked;
            this.branchCreated = branchCreated;
            this.commitCreated = commitCreated;
            this.prButtonClicked = prButtonClicked;
            // Do runs once for each subscriber on each event, so two PRCreated registrations
            // increment the run count twice for a single pull request.
            this.prCreated = prCreated
                .Do(_ => usageTracker.IncrementTutorialRunCount());

            // ToProperty seeds the starting values, so Height reads 170 and Target reads
            // "tutorialStart" until the first UpdateHeight or UpdatePopupTarget call.
            heightObs = heightSubject.ToProperty(this, x => x.Height, 170);
            targetObs = targetSubject.ToProperty(this, x => x.Target, "tutorialStart");

            Cancel = ReactiveCommand.CreateAsyncObservable(_ => EndTutorial());
            // Errors raised while running EndTutorial through Cancel go to ThrownExceptions and
            // are logged here.
            Cancel.ThrownExceptions.Subscribe(ex => log.Error("Could not cancel the tutorial", ex));
        }

        /// <summary>
        /// JavascriptIgnore hides the member from CefSharp's JavaScript binding, which leaves only
        /// the plain public methods visible to script.
        /// </summary>
        [JavascriptIgnore]
        public bool IsPopupVisible
        {
            get { return isPopupVisible; }
            set { this.RaiseAndSetIfChanged(ref isPopupVisible, value); }
        }

        [JavascriptIgnore]
        public bool IsActive
        {
            get { return isActive; }
            set { this.RaiseAndSetIfChanged(ref isActive, value); }
        }

        [JavascriptIgnore]
        public bool IsEnded
        {
            get { return isEnded; }
            set { this.RaiseAndSetIfChanged(ref isEnded, value); }
        }

        [JavascriptIgnore]
        public IObservable<string> TriggerFired
        {
            // The subject is returned typed as IObservable, so consumers can subscribe but cannot
            // push names into it.
            get { return triggerFired; }
        }

        [JavascriptIgnore]
        public ReactiveCommand<Unit> Cancel { get; private set; }

        [JavascriptIgnore]
        public double Height
        {
            get { return heightObs.Value; }
        }

        [JavascriptIgnore]
        public string Target
        {
            get { return targetObs.Value; }
        }

        /// <summary>
        /// Names must match the strings given to RegisterForTrigger exactly, because Enum.Parse is
        /// called without ignoring case.
        /// </summary>
        enum Trigger
        {
            BranchButtonClicked,
            BranchCreated,
            CommitCreated,
            PRButtonClicked,
            PRCreated
        }

        public void Open()
        {
            // making this run on the UI thread because the browser interop needs to operate on a non-TP thread.

            Observable.Start(() => IsPopupVisible = true, RxApp.MainThreadScheduler);
        }

        public void Quit()
        {
            // The observable from ExecuteAsync does nothing until it is subscribed. Going through
            // Cancel, unlike Complete, sends failures to the logger.
            Cancel.ExecuteAsync().Subscribe();
        }

        public void Complete()
        {
            EndTutorial().Subscribe();
        }

        public void Close()
        {
            // making this run on the UI thread because the browser interop needs to operate on a non-TP thread.

            Observable.Start(() => IsPopupVisible = false, RxApp.MainThreadScheduler);
        }

        public void UpdatePopupTarget(string target)
        {
            targetSubject.OnNext(target);
        }

        public void UpdateHeight(double height)
        {
            heightSubject.OnNext(height);
        }

        public void RegisterForTrigger(string triggerName)
        {
            // An unknown name throws. A numeric string also parses: "9" yields a value that no
            // case matches, so source stays empty and nothing ever fires.
            var trigger = (Trigger) Enum.Parse(typeof(Trigger), triggerName);

            IObservable<Unit> source = Observable.Empty<Unit>();
            switch (trigger)
            {
                case Trigger.BranchButtonClicked:
                    source = branchButtonClicked;
                    break;
                case Trigger.BranchCreated:
                    source = branchCreated;
                    break;
                case Trigger.CommitCreated:
                    source = commitCreated;
                    break;
                case Trigger.PRButtonClicked:
                    source = prButtonClicked;
                    break;
                case Trigger.PRCreated:
                    source = prCreated;
                    break;
            }

            // Take(1) reports one firing and then unsubscribes. Registering the same name twice
            // creates two subscriptions and two reports, and neither can be cancelled.
            source.Take(1).Subscribe(_ => triggerFired.OnNext(triggerName));
        }

        public void MakeLocalChanges(string fileName, string content)
        {
            var workingDirectory = repositoryViewModel.Model.LocalWorkingDirectory;
            var fullFile = Path.Combine(workingDirectory, fileName);
            // If fileName is absolute, Path.Combine returns it unchanged. With "..\x.txt" under
            // C:\repo the path resolves to C:\x.txt, which fails this check and throws before
            // anything is written.
            if (!IsInsideDirectory(workingDirectory, fullFile))
                throw new ArgumentException("The file must be inside the repository working directory.", "fileName");
            File.WriteAllText(fullFile, content);

            repositoryViewModel.NewCommit.RefreshWorkingDirectory()
                .Subscribe(x =>
                {
                    // This runs only after the refresh emits, so the selection reflects the file
                    // just written.
                    repositoryViewModel.ComparisonGraph.SelectUncommittedChanges.Execute(null);
                });
        }

        static bool IsInsideDirectory(string directory, string path)
        {
            // An empty or null directory falls back to the current directory.
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
            // The trailing separator stops a sibling from matching as a prefix: without it,
            // C:\repo would accept C:\repo2\a.txt. The later comparison ignores case.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                basePath += Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        IObservable<Unit> EndTutorial()
        {
            // The flags are set together on the UI thread, and the returned observable emits a
            // single Unit once they are set.
            return Observable.Start(() =>
            {
                IsActive = false;
                IsEnded = true;
                IsPopupVisible = false;
                return Unit.Default;
            }, RxApp.MainThreadScheduler);
        }
    }
}
