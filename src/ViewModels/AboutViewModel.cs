using System;
using System.ComponentModel.Composition;
using System.Globalization;
using GitHub.Extensions;
using GitHub.Helpers;
using ReactiveUI;

namespace GitHub.ViewModels
{
    /// <summary>
    /// The About screen: the running version, the update state and release notes, the licences of
    /// the software the program uses, the log and a way to contact support.
    /// </summary>
    [Export(typeof(AboutViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AboutViewModel : ReactiveModalScreen
    {
        const string releaseNotesUrl = "https://codehost.example/desktop/release-notes";

        [ImportingConstructor]
        public AboutViewModel(
            IAppVersionProvider versionProvider,
            ISoftwareUpdateViewModel softwareUpdate,
            ILicenseViewModel license,
            IAppLogManager appLogManager,
            IBrowser browser)
        {
            Ensure.ArgumentNotNull(versionProvider, "versionProvider");
            Ensure.ArgumentNotNull(softwareUpdate, "softwareUpdate");
            Ensure.ArgumentNotNull(license, "license");
            Ensure.ArgumentNotNull(appLogManager, "appLogManager");
            Ensure.ArgumentNotNull(browser, "browser");

            SoftwareUpdate = softwareUpdate;
            License = license;
            AppVersionString = String.Format(CultureInfo.InvariantCulture, "Version {0} ({1})",
                versionProvider.Version, versionProvider.ShortSha);

            OpenLogCommand = ReactiveCommand.Create();
            OpenLogCommand.Subscribe(_ => appLogManager.SpillTheLogToDesktop());

            ContactSupportCommand = ReactiveCommand.Create();
            ContactSupportCommand.Subscribe(_ => browser.OpenContactSupportUrl());

            ShowChangeLogCommand = ReactiveCommand.Create();
            ShowChangeLogCommand.Subscribe(_ => browser.OpenUrl(releaseNotesUrl));
        }

        public string AppVersionString { get; private set; }

        public ISoftwareUpdateViewModel SoftwareUpdate { get; private set; }

        public ILicenseViewModel License { get; private set; }

        /// <summary>
        /// Writes the latest log lines to a file on the desktop.
        /// </summary>
        public ReactiveCommand<object> OpenLogCommand { get; private set; }

        public ReactiveCommand<object> ContactSupportCommand { get; private set; }

        /// <summary>
        /// Opens the release notes in the browser (the screen offers it when they could not be
        /// loaded).
        /// </summary>
        public ReactiveCommand<object> ShowChangeLogCommand { get; private set; }

        /// <summary>
        /// Opening the screen checks for an update, so it shows the current state.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();
            SoftwareUpdate.CheckForUpdatesCommand.Execute(null);
        }
    }
}
