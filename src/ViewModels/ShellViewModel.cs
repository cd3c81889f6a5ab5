using System;
using System.ComponentModel.Composition;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Caliburn.Micro;
using GitHub.Extensions;
using GitHub.Extensions.Caliburn;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.Models;
using NLog;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.ViewModels
{
    /// <summary>
    /// The main window's view model. It conducts the dashboard, shows one modal screen at a time
    /// over it (options, about, sign-in, scan, welcome wizard) and holds the dialogs that answer
    /// user errors: the generic dialog, the SSH error dialog, the untrusted-certificate, password
    /// and two-factor prompts, and the progress overlay.
    /// </summary>
    [Export(typeof(IShellViewModel))]
    [Export(typeof(ILoginShell))]
    [Export(typeof(IModalShell))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ShellViewModel : ReactiveConductor<IScreen>, IShellViewModel, IDisposable
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly IAppContext appContext;
        readonly IPresentationLocator presentationLocator;
        readonly IWelcomeWizardState welcomeWizardState;
        readonly GitExtractionVisualHelper gitExtractionVisualHelper;
        readonly Lazy<IDashboardViewModel> dashboard;
        readonly CompositeDisposable disposables = new CompositeDisposable();
        readonly ObservableAsPropertyHelper<bool> mainContentEnabled;

        object modalActiveItem;
        IModalScreen modalActiveItemViewModel;
        bool modalItemShowing;
        bool modalViewCanCancel;
        bool isPreRequisitesLoaded;

        [ImportingConstructor]
        public ShellViewModel(
            IAppContext appContext,
            IPresentationLocator presentationLocator,
            IWelcomeWizardState welcomeWizardState,
            IProgressViewModel progressDialog,
            ICertificateErrorDialogViewModel certificateDialog,
            IErrorDialogViewModel errorDialog,
            ITwoFactorDialogViewModel twoFactorDialog,
            GitExtractionVisualHelper gitExtractionVisualHelper,
            IApplicationShellInitializer applicationShellInitializer,
            Lazy<IDashboardViewModel> dashboard)
        {
            Ensure.ArgumentNotNull(appContext, "appContext");
            Ensure.ArgumentNotNull(presentationLocator, "presentationLocator");
            Ensure.ArgumentNotNull(welcomeWizardState, "welcomeWizardState");
            Ensure.ArgumentNotNull(progressDialog, "progressDialog");
            Ensure.ArgumentNotNull(certificateDialog, "certificateDialog");
            Ensure.ArgumentNotNull(errorDialog, "errorDialog");
            Ensure.ArgumentNotNull(twoFactorDialog, "twoFactorDialog");
            Ensure.ArgumentNotNull(gitExtractionVisualHelper, "gitExtractionVisualHelper");
            Ensure.ArgumentNotNull(applicationShellInitializer, "applicationShellInitializer");
            Ensure.ArgumentNotNull(dashboard, "dashboard");

            this.appContext = appContext;
            this.presentationLocator = presentationLocator;
            this.welcomeWizardState = welcomeWizardState;
            this.gitExtractionVisualHelper = gitExtractionVisualHelper;
            this.dashboard = dashboard;

            Dialog = new DialogViewModel();
            ProgressDialog = progressDialog;
            PasswordDialog = new PasswordDialogViewModel(appContext);
            TwoFactorDialog = twoFactorDialog;
            CertificateDialog = certificateDialog;
            ErrorDialog = errorDialog;

            CancelModalViewCommand = ReactiveCommand.Create(this.WhenAny(x => x.ModalViewCanCancel, x => x.Value));
            CancelModalViewCommand.Subscribe(_ => ModalActiveItemViewModel.Cancel());

            // The About screen tells what the update brings and restarts into it.
            ShowSoftwareUpdate = ReactiveCommand.Create();
            ShowSoftwareUpdate.Subscribe(_ => ShowAbout());

            var dialogShowing = this.WhenAny(
                x => x.Dialog.IsShowing,
                x => x.ProgressDialog.IsShowing,
                x => x.PasswordDialog.IsShowing,
                x => x.TwoFactorDialog.IsShowing,
                x => x.CertificateDialog.IsShowing,
                x => x.ErrorDialog.IsShowing,
                (a, b, c, d, e, f) => a.Value || b.Value || c.Value || d.Value || e.Value || f.Value);
            mainContentEnabled = this.WhenAny(x => x.IsPreRequisitesLoaded, x => x.ModalItemShowing,
                    (loaded, modal) => loaded.Value && !modal.Value)
                .CombineLatest(dialogShowing, (enabled, dialog) => enabled && !dialog)
                .ToProperty(this, x => x.MainContentEnabled);

            // The handler registered last is asked first, so the generic one goes in first.
            disposables.Add(UserError.RegisterHandler(error => OnMainThread(() => ShowUserError(error))));
            disposables.Add(UserError.RegisterHandler<PasswordRequiredUserError>(error => OnMainThread(() => PasswordDialog.Show(error))));
            disposables.Add(UserError.RegisterHandler<TwoFactorRequiredUserError>(error => OnMainThread(() => TwoFactorDialog.Show(error))));
            disposables.Add(UserError.RegisterHandler<CertificateNotTrustedUserError>(error => OnMainThread(() => CertificateDialog.Show(error))));

            applicationShellInitializer.SetupPostLoginHandler(EnsureGitIsExtracted);
        }

        public IDialogViewModel Dialog { get; private set; }
        public IProgressViewModel ProgressDialog { get; private set; }
        public IPasswordDialogViewModel PasswordDialog { get; private set; }
        public ITwoFactorDialogViewModel TwoFactorDialog { get; private set; }
        public ICertificateErrorDialogViewModel CertificateDialog { get; private set; }
        public IErrorDialogViewModel ErrorDialog { get; private set; }

        public ReactiveCommand<object> CancelModalViewCommand { get; private set; }
        public ReactiveCommand<object> ShowSoftwareUpdate { get; private set; }

        /// <summary>
        /// The view of the modal screen that is showing, or null.
        /// </summary>
        public object ModalActiveItem
        {
            get { return modalActiveItem; }
            set { this.RaiseAndSetIfChanged(ref modalActiveItem, value); }
        }

        public IModalScreen ModalActiveItemViewModel
        {
            get { return modalActiveItemViewModel; }
            private set { this.RaiseAndSetIfChanged(ref modalActiveItemViewModel, value); }
        }

        public bool ModalItemShowing
        {
            get { return modalItemShowing; }
            private set { this.RaiseAndSetIfChanged(ref modalItemShowing, value); }
        }

        public bool ModalViewCanCancel
        {
            get { return modalViewCanCancel; }
            private set { this.RaiseAndSetIfChanged(ref modalViewCanCancel, value); }
        }

        /// <summary>
        /// True once git is ready to run.
        /// </summary>
        public bool IsPreRequisitesLoaded
        {
            get { return isPreRequisitesLoaded; }
            private set { this.RaiseAndSetIfChanged(ref isPreRequisitesLoaded, value); }
        }

        /// <summary>
        /// The dashboard takes input only when git is ready and no modal screen or dialog covers it.
        /// </summary>
        public bool MainContentEnabled
        {
            get { return mainContentEnabled.Value; }
        }

        /// <summary>
        /// Shows the screen over the dashboard, in place of any modal screen showing (which is
        /// closed). The screen hides itself through its parent shell when it closes.
        /// </summary>
        public void ShowModalView(IModalScreen viewModel)
        {
            Ensure.ArgumentNotNull(viewModel, "viewModel");

            var previous = ModalActiveItemViewModel;
            if (previous != null && previous != viewModel && previous.IsActive)
                previous.Deactivate(true);

            viewModel.Parent = this;
            var view = presentationLocator.LocateViewForModel(viewModel);
            presentationLocator.Bind(viewModel, view);

            ModalActiveItem = view;
            ModalActiveItemViewModel = viewModel;
            ModalViewCanCancel = viewModel.ShowBackButton;
            ModalItemShowing = true;
            welcomeWizardState.IsWelcomeWizardShowing = viewModel is IWelcomeWizardViewModel;

            viewModel.Activate();
        }

        public void HideModalView()
        {
            var screen = ModalActiveItemViewModel;
            if (screen == null)
                return;

            ModalItemShowing = false;
            ModalViewCanCancel = false;
            ModalActiveItemViewModel = null;
            ModalActiveItem = null;
            welcomeWizardState.IsWelcomeWizardShowing = false;

            // A screen that closed itself is already deactivated.
            if (screen.IsActive)
                screen.Deactivate(true);
        }

        public void ShowDashboard()
        {
            ActivateItem(dashboard.Value);
        }

        /// <summary>
        /// The first time, the welcome wizard (which signs in as its first step); after that the
        /// sign-in screen.
        /// </summary>
        public void ShowLoginView()
        {
            if (appContext.Get<IUserSettingsModel>().HasRunWelcomeWizard)
                ShowModalView(appContext.Get<LoginViewModel>());
            else
                ShowModalView(appContext.Get<WelcomeWizardViewModel>());
        }

        public void ShowOptions()
        {
            ShowModalView(appContext.Get<IOptionsViewModel>());
        }

        public void ShowAbout()
        {
            ShowModalView(appContext.Get<AboutViewModel>());
        }

        /// <summary>
        /// Replaces the options with the scan of their repository folder.
        /// </summary>
        public void ShowScanForRepos(IOptionsViewModel options)
        {
            Ensure.ArgumentNotNull(options, "options");

            var scan = appContext.Get<IScanViewModel>();
            ShowModalView(scan);
            scan.Scan(options.StorageDirectory);
        }

        public IObservable<Unit> AddTutorialRepository()
        {
            return appContext.Get<ITutorialSequence>().Start();
        }

        /// <summary>
        /// Extracts the program's git once (showing the progress overlay) and writes the Git Shell's
        /// set-up script; completes when git can run.
        /// </summary>
        public IObservable<Unit> EnsureGitIsExtracted()
        {
            return gitExtractionVisualHelper.EnsureExtracted();
        }

        /// <summary>
        /// On the first activation: the dashboard becomes the active item (and is activated with the
        /// shell), and git is made ready.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();

            ShowDashboard();
            EnsureGitIsExtracted()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => IsPreRequisitesLoaded = true, ex => log.Error(ex, "Git could not be extracted"));
        }

        /// <summary>
        /// A user error whose cause is the server refusing the request (an SSH key it does not
        /// accept) shows the server's message in the error dialog; any other one the dialog.
        /// </summary>
        IObservable<RecoveryOptionResult> ShowUserError(UserError error)
        {
            return error.InnerException is PermissionDeniedException
                ? ErrorDialog.Show.ExecuteAsync(error)
                : Dialog.Show(error);
        }

        static IObservable<RecoveryOptionResult> OnMainThread(Func<IObservable<RecoveryOptionResult>> show)
        {
            return Observable.Defer(show).SubscribeOn(RxApp.MainThreadScheduler);
        }

        public void Dispose()
        {
            disposables.Dispose();
        }
    }
}
