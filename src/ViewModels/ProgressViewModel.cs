/*
 * Two view models live here. The first is a shared progress indicator. It holds a 0–100 value,
 * works out from it whether work is running and whether the indicator should be visible, and
 * republishes the value and the state on the message bus. Show runs a task observable and feeds
 * its values into that progress value. The second is a modal repository options screen that owns
 * four settings tab view models. It loads repository settings into them when activated or
 * refreshed, saves them one after another, then raises SettingsSaved and closes.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.RepositoryConnections;
using NLog;
using ReactiveUI;

namespace GitHub.ViewModels
{
    /// <summary>
    /// Marked Shared, so every importer of IProgressViewModel from the same container receives the
    /// same instance and sees the same progress state.
    /// </summary>
    [Export(typeof(IProgressViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ProgressViewModel : ReactiveObject, IProgressViewModel
    {
        readonly IMessageBus messageBus;
        bool canCancel;
        string caption;
        readonly ObservableAsPropertyHelper<bool> isShowing;
        readonly ObservableAsPropertyHelper<bool> inProgress;
        string message;
        int progressValue;
        /// <summary>
        /// Read only to hide the indicator while the welcome wizard is showing.
        /// </summary>
        readonly IWelcomeWizardState welcomeWizardState;

        [ImportingConstructor]
        public ProgressViewModel(IMessageBus messageBus, IWelcomeWizardState welcomeWizardState)
        {
            Ensure.ArgumentNotNull(messageBus, nameof(messageBus));
            Ensure.ArgumentNotNull(welcomeWizardState, nameof(welcomeWizardState));

            this.messageBus = messageBus;
            this.welcomeWizardState = welcomeWizardState;

            // Default caption; Show overwrites it along with Message.
            Caption = "Please Wait…";

            // InProgress is true only for values strictly between 0 and 100. For example, 0 and
            // 100 both give false and 50 gives true, so setting 100 when a task completes hides
            // the indicator.
            inProgress = this.WhenAny(x => x.ProgressValue, x => x.Value)
                .Select(x => x > 0 && x < 100)
                .ToProperty(this, x => x.InProgress);

            // IsShowing is false whenever the wizard is showing, whatever the progress. Otherwise
            // it follows InProgress.
            isShowing = this.WhenAny(x => x.welcomeWizardState.IsWelcomeWizardShowing,
                x => x.InProgress,
                    (wizardShowing, progress) => !wizardShowing.Value && progress.Value)
                .ToProperty(this, x => x.IsShowing);

            // route the progress changes through messagebus to batch them up as 
            // win7 support outputting the global progress state on the taskbar.
            this.WhenAny(x => x.ProgressValue, x => x.Value)
                .Select(x => new Tuple<string, int>("global_progress", x))
                .Subscribe(x =>
                {
                    // Each ProgressValue change goes out as a ("global_progress", value) tuple
                    // under the GlobalProgressValue contract.
                    this.messageBus.SendMessage(x, "GlobalProgressValue");
                });

            this.WhenAny(x => x.InProgress, x => x.Value)
                .Select(x => new Tuple<string, bool>("global_progress", x))
                .Subscribe(x =>
                {
                    // The derived InProgress flag goes out separately under the
                    // GlobalProgressState contract, with the same "global_progress" key.
                    this.messageBus.SendMessage(x, "GlobalProgressState");
                });
        }

        public bool CanCancel
        {
            get { return canCancel; }
            set { this.RaiseAndSetIfChanged(ref canCancel, value); }
        }

        public string Caption
        {
            get { return caption; }
            set { this.RaiseAndSetIfChanged(ref caption, value); }
        }

        public string Message
        {
            get { return message; }
            set { this.RaiseAndSetIfChanged(ref message, value); }
        }

        public int ProgressValue
        {
            get { return progressValue; }
            set { this.RaiseAndSetIfChanged(ref progressValue, value); }
        }

        public bool IsShowing
        {
            get { return isShowing.Value; }
        }

        public bool InProgress
        {
            get { return inProgress.Value; }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Automatically disposed when the observable completes.")]
        public IObservable<Unit> Show(IObservable<ProgressResult> task, string progressCaption, string progressMessage)
        {
            // Defer sets Caption and Message when the result is subscribed, not when Show is
            // called, and sets them again on each subscription.
            return Observable.Defer(() => 
            {
                Caption = progressCaption;
                Message = progressMessage;
                // Values are moved to the UI thread before ProgressValue is assigned. If the task
                // fails, a user error message is shown, and each value that produces becomes a
                // ProgressResult of 0. That drops InProgress to false. Completion forces
                // ProgressValue to 100.
                return
                    task
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Catch<ProgressResult, Exception>(ex =>
                            StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.GitExtractionFailed)
                                .Select(_ => new ProgressResult(0)))
                        .Do(x => ProgressValue = x.ProgressValue, () => ProgressValue = 100)
                        .AsCompletion();
            });
        }
    }

    /// <summary>
    /// Modal screen that groups the general, ignored files, attributes and Git LFS settings tabs
    /// for one repository.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Observables are automatically disposed OnComplete")]
    public class RepositoryOptionsViewModel : ReactiveModalScreen
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Emits once each time the save chain reaches its notification step. Outside code can
        /// subscribe through SettingsSaved.
        /// </summary>
        readonly Subject<Unit> settingsSaved = new Subject<Unit>();
        bool isSaveInProgress;
        GeneralSettingsViewModel generalSettingsViewModel;
        IgnoredFilesViewModel ignoreSettingsViewModel;
        AttributesFileViewModel attributesFileViewModel;
        GitLfsSettingsViewModel gitLfsSettingsViewModel;
        readonly IGitClient gitClient;
        readonly IRepositoryModel repository;

        public RepositoryOptionsViewModel(IRepositoryViewModel repository, IBrowser browser, IDefaultGitConfigurationProvider configurationProvider)
        {
            Ensure.ArgumentNotNull(repository, nameof(repository));
            Ensure.ArgumentNotNull(browser, nameof(browser));
            Ensure.ArgumentNotNull(configurationProvider, nameof(configurationProvider));

            this.repository = repository.Model;
            gitClient = repository.GitClient;

            // CloseCommand must exist before the tab view models below, because each tab receives
            // this same command instance.
            CloseCommand = ReactiveCommand.CreateAsyncObservable(_ => Close());
            CloseCommand.Subscribe();

            RefreshSettings = ReactiveCommand.CreateAsyncObservable(_ => RefreshTabs());
            RefreshSettings.Subscribe();

            // OK runs the whole save chain, which ends by closing the screen.
            OkCommand = ReactiveCommand.CreateAsyncObservable(_ => SaveSettings());
            OkCommand.Subscribe();

            GeneralSettingsViewModel = new GeneralSettingsViewModel(this.repository, gitClient, browser, CloseCommand);
            IgnoreSettingsViewModel = new IgnoredFilesViewModel(this.repository, gitClient, browser, configurationProvider, CloseCommand);
            AttributesFileViewModel = new AttributesFileViewModel(this.repository, gitClient, browser, configurationProvider, CloseCommand);
            GitLfsSettingsViewModel = new GitLfsSettingsViewModel(this.repository, gitClient, CloseCommand, browser);
        }

        public ReactiveCommand<Unit> OkCommand { get; private set; }

        public ReactiveCommand<Unit> CloseCommand { get; private set; }

        public ReactiveCommand<Unit> RefreshSettings { get; private set; }

        public Subject<Unit> SettingsSaved { get { return settingsSaved; } }

        public GeneralSettingsViewModel GeneralSettingsViewModel
        {
            get { return generalSettingsViewModel; }
            set { this.RaiseAndSetIfChanged(ref generalSettingsViewModel, value); }
        }

        public IgnoredFilesViewModel IgnoreSettingsViewModel
        {
            get { return ignoreSettingsViewModel; }
            set { this.RaiseAndSetIfChanged(ref ignoreSettingsViewModel, value); }
        }

        public AttributesFileViewModel AttributesFileViewModel
        {
            get { return attributesFileViewModel; }
            set { this.RaiseAndSetIfChanged(ref attributesFileViewModel, value); }
        }

        public bool IsSaveInProgress
        {
            get { return isSaveInProgress; }
            private set { this.RaiseAndSetIfChanged(ref isSaveInProgress, value); }
        }

        public GitLfsSettingsViewModel GitLfsSettingsViewModel
        {
            get { return gitLfsSettingsViewModel; }
            set { this.RaiseAndSetIfChanged(ref gitLfsSettingsViewModel, value); }
        }

        protected override void OnActivate()
        {
            // Reloads every tab from the repository each time the screen is activated.
            RefreshTabs().Subscribe();
        }

        IObservable<Unit> Update(RepositorySettings x)
        {
            // Refreshes the tabs in a fixed order: general, ignored files, attributes, then LFS.
            // Each refresh starts from the previous tab's result, and all of them receive the same
            // settings object x.
            return GeneralSettingsViewModel.RefreshSettings(x)
                .SelectMany(_ => IgnoreSettingsViewModel.RefreshSettings(x))
                .SelectMany(_ => AttributesFileViewModel.RefreshSettings(x))
                .SelectMany(_ => GitLfsSettingsViewModel.RefreshSettings(x))
                .AsCompletion();
        }

        IObservable<Unit> RefreshTabs()
        {
            // A failed read is logged and turned into an empty sequence. Update then never runs
            // and the tabs keep whatever they already showed. Results are moved to the UI thread
            // before the tab view models are updated.
            return gitClient.GetRepositorySettings(repository)
                .Catch<RepositorySettings, Exception>(ex =>
                {
                    log.Error("Failed to read repository settings.", ex);
                    return Observable.Empty<RepositorySettings>();
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .SelectMany(Update);
        }

        IObservable<Unit> SaveSettings()
        {
            // Sets IsSaveInProgress, then chains the four tab saves in the same order as the
            // refresh. A failure anywhere before the Catch is logged and does not reach OkCommand
            // as an error. The remaining steps clear the saving flag on the UI thread, raise
            // SettingsSaved and close the screen.
            return SetIsSaving(true)
                .ContinueAfter(() => GeneralSettingsViewModel.SaveSettings())
                .ContinueAfter(() => IgnoreSettingsViewModel.SaveSettings())
                .ContinueAfter(() => AttributesFileViewModel.SaveSettings())
                .ContinueAfter(() => GitLfsSettingsViewModel.SaveSettings())
                .Catch<Unit, Exception>(ex =>
                {
                    log.Error("Failed to save repository settings.", ex);
                    return Observable.Empty<Unit>();
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .ContinueAfter(() => SetIsSaving(false))
                .Do(x => settingsSaved.OnNext(Unit.Default))
                .ContinueAfter(Close);
        }

        IObservable<Unit> Close()
        {
            // Deferred so the inherited Cancel runs only when the returned observable is
            // subscribed. Building the save chain or calling CloseCommand's factory does not close
            // anything by itself.
            return Observable.Defer(() =>
            {
                Cancel();
                return Observable.Return(Unit.Default);
            });
        }

        IObservable<Unit> SetIsSaving(bool saving)
        {
            // Deferred for the same reason: the flag changes at the point in the chain where this
            // step is subscribed, not when SaveSettings builds the chain.
            return Observable.Defer(() =>
            {
                IsSaveInProgress = saving;
                return Observable.Return(Unit.Default);
            });
        }
    }
}
