using System;
using System.ComponentModel.Composition;
using System.Deployment.Application;
using System.Globalization;
using System.Reactive.Linq;
using System.Windows;
using Caliburn.Micro;
using GitHub.Cache;
using GitHub.Extensions.Caliburn;
using GitHub.Models;
using GitHub.UI;
using GitHub.ViewModels;
using NLog;
using ReactiveUI;

namespace GitHub.Helpers
{
    /// <summary>
    /// The start-up steps; the bootstrapper calls them in the order IStartupManager lists them.
    /// Every service is taken only when its step runs, so a command-line job that ends the process
    /// early creates no more than it needs.
    /// </summary>
    [Export(typeof(IStartupManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class StartupManager : IStartupManager
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly Lazy<IAppLogManager> appLogManager;
        readonly Lazy<CrashManager> crashManager;
        readonly Lazy<IUsageTracker> usageTracker;
        readonly Lazy<ICommandLineHandler> commandLineHandler;
        readonly Lazy<IUrlProtocolInstaller> urlProtocolInstaller;
        readonly Lazy<IShortcutManager> shortcutManager;
        readonly Lazy<IRestartRecoveryManager> restartRecoveryManager;
        readonly Lazy<ISharedCacheMigrator> sharedCacheMigrator;
        readonly Lazy<IUserSettingsModel> userSettings;
        readonly Lazy<IEventAggregator> events;
        readonly Lazy<IImageCache> imageCache;
        readonly Lazy<IPresentationLocator> presentationLocator;
        readonly Lazy<IMsysGitCertificateInstaller> certificateInstaller;
        readonly Lazy<CleanupManager> cleanupManager;
        readonly Lazy<IShellViewModel> shell;

        [ImportingConstructor]
        public StartupManager(
            Lazy<IAppLogManager> appLogManager,
            Lazy<CrashManager> crashManager,
            Lazy<IUsageTracker> usageTracker,
            Lazy<ICommandLineHandler> commandLineHandler,
            Lazy<IUrlProtocolInstaller> urlProtocolInstaller,
            Lazy<IShortcutManager> shortcutManager,
            Lazy<IRestartRecoveryManager> restartRecoveryManager,
            Lazy<ISharedCacheMigrator> sharedCacheMigrator,
            Lazy<IUserSettingsModel> userSettings,
            Lazy<IEventAggregator> events,
            Lazy<IImageCache> imageCache,
            Lazy<IPresentationLocator> presentationLocator,
            Lazy<IMsysGitCertificateInstaller> certificateInstaller,
            Lazy<CleanupManager> cleanupManager,
            Lazy<IShellViewModel> shell)
        {
            this.appLogManager = appLogManager;
            this.crashManager = crashManager;
            this.usageTracker = usageTracker;
            this.commandLineHandler = commandLineHandler;
            this.urlProtocolInstaller = urlProtocolInstaller;
            this.shortcutManager = shortcutManager;
            this.restartRecoveryManager = restartRecoveryManager;
            this.sharedCacheMigrator = sharedCacheMigrator;
            this.userSettings = userSettings;
            this.events = events;
            this.imageCache = imageCache;
            this.presentationLocator = presentationLocator;
            this.certificateInstaller = certificateInstaller;
            this.cleanupManager = cleanupManager;
            this.shell = shell;
        }

        /// <summary>
        /// The log is set up first: the crash handlers flush it, and every later step writes to it.
        /// </summary>
        public void StartCrashManager()
        {
            appLogManager.Value.Initialize();
            var unused = crashManager.Value;
        }

        public void StartUsageTracker()
        {
            usageTracker.Value.IncrementLaunchCount();
        }

        /// <summary>
        /// A command-line job, or handing the arguments to the instance already running, ends the
        /// process here.
        /// </summary>
        public void HandleCommandLine()
        {
            commandLineHandler.Value.Handle();
        }

        public void LogStartup()
        {
            log.Info(CultureInfo.InvariantCulture, "Starting version {0} on {1} ({2}-bit), CLR {3}",
                typeof(StartupManager).Assembly.GetName().Version, Environment.OSVersion,
                Environment.Is64BitProcess ? 64 : 32, Environment.Version);
        }

        /// <summary>
        /// Registers the github-windows links with the current user's registry; without the rights
        /// to do so it only logs (the --install option asks for them).
        /// </summary>
        public void InstallUrlProtocolHandler()
        {
            try
            {
                urlProtocolInstaller.Value.RegisterUrlProtocol();
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Could not register the URL protocol");
            }
        }

        /// <summary>
        /// The shortcuts point at the ClickOnce deployment, so there are none to make without one.
        /// </summary>
        public void InstallShortcuts()
        {
            if (!ApplicationDeployment.IsNetworkDeployed)
                return;

            shortcutManager.Value.Install();
        }

        public void RegisterForApplicationRecovery()
        {
            restartRecoveryManager.Value.RegisterForApplicationRecovery();
        }

        /// <summary>
        /// Moves old caches into the shared one, loads the user's settings and saves every later
        /// change to them.
        /// </summary>
        public void PrepareUserSettings()
        {
            sharedCacheMigrator.Value.Migrate();
            userSettings.Value.Refresh().Wait();
            userSettings.Value.SetUpAutoSave();
        }

        /// <summary>
        /// Tells the screens each time the program's window becomes the active one.
        /// </summary>
        public void PrepareUserInterface()
        {
            Application.Current.Activated += (s, e) => events.Value.Publish(new ApplicationActivatedEvent());
        }

        /// <summary>
        /// Opens the image cache in the background, so the first avatars do not wait for it.
        /// </summary>
        public void PreloadImageCaches()
        {
            Observable.Start(() => imageCache.Value, RxApp.TaskpoolScheduler)
                .Subscribe(_ => { }, ex => log.Warn(ex, "Could not open the image cache"));
        }

        /// <summary>
        /// View-model hosts in the views find their views as the rest of the program does.
        /// </summary>
        public void RegisterViewLocator()
        {
            var locator = presentationLocator.Value;
            SimpleViewModelViewHost.LocateView = viewModel =>
            {
                var view = locator.LocateViewForModel(viewModel);
                locator.Bind(viewModel, view);
                return view;
            };
        }

        public void InstallSystemDerivedCertificateBundle()
        {
            certificateInstaller.Value.InstallSystemDerivedCertificateBundle()
                .SubscribeOn(RxApp.TaskpoolScheduler)
                .Subscribe(_ => { }, ex => log.Error(ex, "Could not install the certificate bundle for git"));
        }

        public void CleanupDeletedDirectories()
        {
            cleanupManager.Value.Clean()
                .SubscribeOn(RxApp.TaskpoolScheduler)
                .Subscribe(_ => { }, ex => log.Error(ex, "Cleaning up failed"));
        }

        /// <summary>
        /// Shows the main window with the shell, which opens the dashboard; on a first run the
        /// dashboard then asks the shell for the welcome wizard.
        /// </summary>
        public void StartWelcomeSequence()
        {
            var shellViewModel = shell.Value;
            var locator = presentationLocator.Value;
            var window = (Window)locator.LocateViewForModel(shellViewModel);
            locator.Bind(shellViewModel, window);
            ((IActivate)shellViewModel).Activate();

            Application.Current.MainWindow = window;
            window.Show();
        }

        public void Dispose()
        {
            if (appLogManager.IsValueCreated)
                appLogManager.Value.FlushLogBeforeExit();
        }
    }
}
