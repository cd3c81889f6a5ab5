/*
 * Drives the ClickOnce self-update of the running app and exposes its progress to the UI. A timer
 * or CheckForUpdatesCommand runs CheckForUpdates, which starts an asynchronous ClickOnce check;
 * CheckForUpdateCompleted then starts the download, and UpdateCompleted marks the update as ready
 * for RestartCommand. Any non-null UpdateVersion triggers a changelog fetch, and the resulting
 * ChangeLog feeds LatestReleases and RetrievingChangeLogFailed. IsUpdateCheckInProgress is the
 * shared flag that keeps checks from overlapping, and only the master instance among running app
 * instances starts a check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Windows;
using GitHub.Extensions;
using GitHub.Models;
using NLog;
using ReactiveUI;
using GitHub.Helpers;
using System.Reactive.Linq;
using System.Deployment.Application;
using System.ComponentModel;
using IMAppInstanceCommunicator = GitHub.Helpers.IAppInstanceCommunicator;

namespace GitHub.ViewModels
{
    /// <summary>
    /// With the Shared creation policy, MEF hands every importer of ISoftwareUpdateViewModel the
    /// same instance within a container.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ISoftwareUpdateViewModel))]
    public class SoftwareUpdateViewModel : ReactiveObject, ISoftwareUpdateViewModel, IDisposable
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Both helpers are derived from ChangeLog in the constructor and are read-only to callers.
        /// </summary>
        readonly ObservableAsPropertyHelper<ICollection<ChangeLogEntry>> latestReleases;
        readonly ObservableAsPropertyHelper<bool> retrievingChangeLogFailed;
        readonly IAppVersionProvider appVersion;
        readonly IChangeLogFetcher changeLogFetcher;
        readonly IMAppInstanceCommunicator instanceCommunicator;

        ChangeLog changeLog;
        bool updateAvailableAndDownloaded;
        bool updateFailed;
        /// <summary>
        /// Stays null until a check finishes or is skipped. It then holds either the running
        /// version (up to date, or another instance checks) or the version ClickOnce reports as
        /// available.
        /// </summary>
        Version updateVersion;
        bool isUpdateCheckInProgress;
        string updateCheckStatus;

        public ReactiveCommand<object> CheckForUpdatesCommand { get; private set; }
        public ReactiveCommand<object> RestartCommand { get; private set; }

        /// <summary>
        /// Fires first after ten seconds, then every two hours once CheckForUpdates has reached the
        /// ClickOnce call.
        /// </summary>
        readonly System.Timers.Timer timer;

        [ImportingConstructor]
        public SoftwareUpdateViewModel(IServiceProvider serviceProvider, IAppVersionProvider versionProvider)
        {
            Ensure.ArgumentNotNull(serviceProvider, "serviceProvider");
            Ensure.ArgumentNotNull(versionProvider, "versionProvider");

            this.appVersion = versionProvider;
            this.changeLogFetcher = serviceProvider.Get<IChangeLogFetcher>();
            this.instanceCommunicator = serviceProvider.Get<IMAppInstanceCommunicator>();

            CurrentVersionString = String.Format(CultureInfo.InvariantCulture, "You are currently running: {0} ({1}).", appVersion.Version, appVersion.ShortSha);

            if (ApplicationDeployment.IsNetworkDeployed)
                ClickOnceAppIconHelper.SetAddRemoveProgramsIcon();
            else
                log.Info("ApplicationDeployment.IsNetworkDeployed = false. We are not going to try and update the Add/Remove Programs Icon.");
            // RaiseAndSetIfChanged raises only on a real change, so setting the same version twice
            // does not fetch the changelog again.
            this
                .WhenAny(x => x.UpdateVersion, x => x.Value)
                .WhereNotNull()
                .Subscribe(_ => FetchLatestChangeLog());

            // WhenAny emits the current value on subscription, so this reads true until the first
            // fetch succeeds.
            retrievingChangeLogFailed = this.WhenAny(x => x.ChangeLog, x => x.Value == null)
                .ToProperty(this, x => x.RetrievingChangeLogFailed);

            // The initial value is null. A later null ChangeLog is filtered out, so the last good
            // list is kept.
            latestReleases = this.WhenAny(x => x.ChangeLog, x => x.Value)
                .Where(x => x != null)
                .Select(x => FilterChangeLog(x.Releases))
                .ToProperty(this, x => x.LatestReleases, null);

            RestartCommand = ReactiveCommand.Create();
            // Restart queues a new process; Shutdown then ends this WPF application.
            RestartCommand.Subscribe(x =>
            {
                System.Windows.Forms.Application.Restart();
                System.Windows.Application.Current.Shutdown();
            });
            CheckForUpdatesCommand = ReactiveCommand.Create();
            CheckForUpdatesCommand.Subscribe(x => CheckForUpdates());

            timer = new System.Timers.Timer(TimeSpan.FromSeconds(10).TotalMilliseconds);
            timer.Elapsed += (o, e) => CheckForUpdates();

            // In the designer the timer never starts, so no automatic check runs.
            if (!App.IsInDesignMode())
                timer.Start();
        }

        /// <summary>
        /// Keeps entries newer than the running version and no newer than UpdateVersion. For
        /// example, running 1.0 with an update of 1.2 keeps 1.1 and 1.2 and drops 1.0 and 1.3. Each
        /// entry's Version string must parse as a System.Version.
        /// </summary>
        ICollection<ChangeLogEntry> FilterChangeLog(IEnumerable<ChangeLogEntry> fullChangeLog)
        {
            return fullChangeLog
                .Where(x =>
                {
                    var thisVersion = new Version(x.Version);
                    var updateVersion = this.UpdateVersion;
                    var currentVersion = appVersion.Version;

                    return thisVersion <= updateVersion && thisVersion > currentVersion;
                })
                .ToArray();
        }

        void CheckForUpdates()
        {
            // Cleared before the in-progress guard, so a call that returns early because a check
            // is running still resets the failure flag.
            UpdateFailed = false;

            if (IsUpdateCheckInProgress)
                return;

            // Stopped so no tick fires during the setup below. The two early returns leave it
            // stopped, which ends automatic checking.
            timer.Stop();

            if (!ApplicationDeployment.IsNetworkDeployed)
            {
                UpdateFailed = true;
                UpdateCheckStatus = "This isn't a networked deployed app.";
                return;
            }

            if (!instanceCommunicator.IsMasterInstance)
            {
                UpdateFailed = true;
                UpdateCheckStatus = "There is another instance running that will check for updates.";
                // Setting the running version still triggers a changelog fetch, but the filter
                // then yields no entries, because nothing can be both newer than and no newer than
                // the same version.
                UpdateVersion = appVersion.Version;
                return;
            }

            timer.Interval = TimeSpan.FromHours(2).TotalMilliseconds;
            UpdateCheckStatus = "Checking for update…";
            // Stays true through the download and is cleared by a completion handler or when an
            // operation fails to start, so a second check cannot start while ClickOnce is still
            // busy.
            IsUpdateCheckInProgress = true;
            log.Info("Checking for new version");

            // Removing the handler before adding it keeps repeated checks from attaching it twice
            // to the shared deployment object.
            var ad = ApplicationDeployment.CurrentDeployment;
            try
            {
                ad.CheckForUpdateCompleted -= CheckForUpdateCompleted;
                ad.CheckForUpdateCompleted += CheckForUpdateCompleted;
                ad.CheckForUpdateAsync();
            }
            catch (Exception ex)
            {
                UpdateFailed = true;
                IsUpdateCheckInProgress = false;
                UpdateCheckStatus = "Checking for update failed.";
                log.Error("Failed to check for sw update", ex);

                // Clean up because we can't do it in our completion event handler.
                ad.CheckForUpdateCompleted -= CheckForUpdateCompleted;
            }

            // Restarted even after a failed start. The check itself finishes later through
            // CheckForUpdateCompleted.
            timer.Start();
        }

        public string CurrentVersionString { get; private set; }

        public bool IsUpdateCheckInProgress
        {
            get { return isUpdateCheckInProgress; }
            set { this.RaiseAndSetIfChanged(ref isUpdateCheckInProgress, value); }
        }

        public string UpdateCheckStatus
        {
            get { return updateCheckStatus; }
            set { this.RaiseAndSetIfChanged(ref updateCheckStatus, value); }
        }

        public ChangeLog ChangeLog
        {
            get { return changeLog; }
            set { this.RaiseAndSetIfChanged(ref changeLog, value); }
        }

        public ICollection<ChangeLogEntry> LatestReleases
        {
            get { return latestReleases.Value; }
        }

        public bool RetrievingChangeLogFailed
        {
            get { return retrievingChangeLogFailed.Value; }
        }

        public bool UpdateAvailableAndDownloaded
        {
            get { return updateAvailableAndDownloaded; }
            set { this.RaiseAndSetIfChanged(ref updateAvailableAndDownloaded, value); }
        }

        public bool UpdateFailed
        {
            get { return updateFailed; }
            private set { this.RaiseAndSetIfChanged(ref updateFailed, value); }
        }

        public Version UpdateVersion
        {
            get { return updateVersion; }
            set { this.RaiseAndSetIfChanged(ref updateVersion, value); }
        }

        /// <summary>
        /// Runs when ClickOnce finishes the check. An error or a no-update result ends the
        /// operation here; an available update moves on to the download, and
        /// IsUpdateCheckInProgress stays set.
        /// </summary>
        void CheckForUpdateCompleted(object sender, CheckForUpdateCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                UpdateFailed = true;
                IsUpdateCheckInProgress = false;
                log.Error("Checking for application update failed.", e.Error);
                UpdateCheckStatus = "Checking for update failed.";
            }
            else if (e.Cancelled || !e.UpdateAvailable)
            {
                IsUpdateCheckInProgress = false;
                UpdateCheckStatus = "GitHub Desktop is up to date.";
                UpdateVersion = appVersion.Version;
            }
            else
            {
                log.Info("New version available: {0}", e.AvailableVersion);
                UpdateCheckStatus = "Downloading update…";
                // This new value starts a changelog fetch, so LatestReleases lists what the
                // download brings.
                this.UpdateVersion = e.AvailableVersion;

                var ad = ApplicationDeployment.CurrentDeployment;
                try
                {
                    // The same remove-then-add step as for CheckForUpdateCompleted, so only one
                    // UpdateCompleted handler is attached.
                    ad.UpdateCompleted -= UpdateCompleted;
                    ad.UpdateCompleted += UpdateCompleted;
                    ad.UpdateAsync();
                }
                catch (Exception ex)
                {
                    UpdateFailed = true;
                    IsUpdateCheckInProgress = false;
                    UpdateCheckStatus = "Downloading update failed.";
                    log.Error("Failed to update", ex);

                    // Clean up because we can't do it in our completion event handler.
                    ad.UpdateCompleted -= UpdateCompleted;
                }
            }
        }

        /// <summary>
        /// Fetch errors are logged and turned into a null ChangeLog, which makes
        /// RetrievingChangeLogFailed true. The subscription is not stored, so the fetch cannot be
        /// cancelled.
        /// </summary>
        void FetchLatestChangeLog()
        {
            changeLogFetcher.FetchChangeLog()
                .Catch<ChangeLog, Exception>(ex =>
                {
                    log.Warn("Couldn't fetch ChangeLog", ex);
                    return Observable.Return<ChangeLog>(null);
                })
                .Subscribe(x => ChangeLog = x);
        }

        /// <summary>
        /// Ends the operation that CheckForUpdates began. A cancelled download only clears the
        /// in-progress flag and leaves the status text as it was.
        /// </summary>
        void UpdateCompleted(object sender, AsyncCompletedEventArgs e)
        {
            IsUpdateCheckInProgress = false;

            if (e.Error != null)
            {
                UpdateFailed = true;
                log.Error("Downloading application update failed.", e.Error);
                UpdateCheckStatus = "Downloading update failed.";
            }
            else if (!e.Cancelled)
            {
                UpdateCheckStatus = "New updates available.";
                // Signals that the downloaded version takes effect after RestartCommand relaunches
                // the app.
                UpdateAvailableAndDownloaded = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the timer is released, whatever the value of disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            this.timer.Dispose();
        }
    }
}
