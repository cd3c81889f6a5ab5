/*
 * Connects the about dialog's controls to an AboutViewModel through ReactiveUI bindings. The
 * ViewModel dependency property follows the control's DataContext. Once the view is activated,
 * one-way bindings show the version text, license and release notes, and command bindings wire up
 * the buttons. Observables over the view model's SoftwareUpdate state decide which status icons,
 * restart button and panels are visible. Each subscription is passed to the activation callback so
 * it is disposed on deactivation, and values are moved to RxApp.MainThreadScheduler before they
 * touch controls.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ReactiveUI;
using GitHub.Models;
using GitHub.ViewModels;

namespace GitHub.Views
{
    /// <summary>
    /// Interaction logic for the about dialog
    /// </summary>
    public partial class AboutView : UserControl, IViewFor<AboutViewModel>
    {
        /// <summary>
        /// The ViewModel corresponding to this View
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(AboutViewModel), typeof(AboutView), new PropertyMetadata(null));

        /// <summary>
        /// Backed by ViewModelProperty; the getter yields null when the stored value is not an
        /// AboutViewModel.
        /// </summary>
        public AboutViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as AboutViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Non-generic view model that ReactiveUI uses; assigning any object that is not an
        /// AboutViewModel stores null.
        /// </summary>
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as AboutViewModel; }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        public AboutView()
        {
            InitializeComponent();

            // Setting DataContext alone is enough to drive every binding below; a DataContext of
            // another type clears ViewModel.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as AboutViewModel;

            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.AppVersionString, v => v.versionLabel.Text));
                d(this.BindCommand(ViewModel, vm => vm.OpenLogCommand, v => v.openLog));
                d(this.BindCommand(ViewModel, vm => vm.ContactSupportCommand, v => v.contactSupport));

                // WhenAny watches the whole chain ViewModel.SoftwareUpdate.UpdateCheckStatus, so
                // replacing the view model or its SoftwareUpdate also re-emits the status text.
                d(this.WhenAny(x => x.ViewModel.SoftwareUpdate.UpdateCheckStatus, x => x.Value)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .BindTo(this, x => x.updateProgressLabel.Text));

                // If an update check is begun, show the progress indication image
                d(this.WhenAny(x => x.ViewModel.SoftwareUpdate.IsUpdateCheckInProgress, x => x.Value)
                    .Select(updateInProgress => updateInProgress ? Visibility.Visible : Visibility.Collapsed)
                    .ObserveOn(RxApp.MainThreadScheduler).BindTo(this, x => x.updateSpinner.Visibility));

                // The failure icon is visible only while UpdateFailed is true.
                d(this.WhenAny(x => x.ViewModel.SoftwareUpdate.UpdateFailed, x => x.Value)
                     .Select(updateFailed => updateFailed ? Visibility.Visible : Visibility.Collapsed)
                     .ObserveOn(RxApp.MainThreadScheduler).BindTo(this, x => x.updateFailedIcon.Visibility));

                // When the update check is no longer running, no update is available
                // and no error has occurred, show that the user is up to date
                d(this.WhenAny(x => x.ViewModel.SoftwareUpdate.IsUpdateCheckInProgress,
                        x => x.ViewModel.SoftwareUpdate.UpdateAvailableAndDownloaded,
                        x => x.ViewModel.SoftwareUpdate.UpdateFailed,
                        (updateCheck, updateAvailable, updateFailed) => !updateCheck.Value && !updateAvailable.Value && !updateFailed.Value)
                        .Select(showUpToDate => showUpToDate ? Visibility.Visible : Visibility.Collapsed)
                        .ObserveOn(RxApp.MainThreadScheduler).BindTo(this, x => x.noUpdatesIcon.Visibility));

                // Bind the restart command and visibility
                d(this.WhenAny(x => x.ViewModel.SoftwareUpdate.RestartCommand, x => x.Value)
                    .ObserveOn(RxApp.MainThreadScheduler).BindTo(this, x => x.restartButton.Command));

                // Restart appears only after the check has finished and an update is downloaded.
                // For example, in progress true and available true gives Collapsed until the check
                // ends.
                d(this.WhenAny(x => x.ViewModel.SoftwareUpdate.IsUpdateCheckInProgress,
                        x => x.ViewModel.SoftwareUpdate.UpdateAvailableAndDownloaded,
                        (updateCheck, updateAvailable) => !updateCheck.Value && updateAvailable.Value)
                        .Select(isReady => isReady ? Visibility.Visible : Visibility.Collapsed)
                        .ObserveOn(RxApp.MainThreadScheduler).BindTo(this, x => x.restartButton.Visibility));

                // This is the inverse of UpdateAvailableAndDownloaded, so the version and progress
                // panel hides whenever a downloaded update exists. The restart button can then
                // take its place.
                d(this.WhenAny(x => x.ViewModel.SoftwareUpdate.UpdateAvailableAndDownloaded, x => x.Value)
                     .Select(isReady => isReady ? Visibility.Collapsed : Visibility.Visible)
                     .ObserveOn(RxApp.MainThreadScheduler).BindTo(this, x => x.versionAndProgressPanel.Visibility));

                // The license object becomes the browser's DataContext, so the browser's own
                // bindings decide how it is rendered.
                d(this.OneWayBind(ViewModel, vm => vm.License, v => v.licenseBrowser.DataContext));

                // When the list of release notes changes, update the UI
                d(this.WhenAny(x => x.ViewModel.SoftwareUpdate.ChangeLog.Releases, x => x.Value)
                    .ObserveOn(RxApp.MainThreadScheduler).BindTo(this, x => x.releaseNotesList.ItemsSource));

                // Show or hide the "unable to load ChangeLog" grid
                d(this.WhenAny(x => x.ViewModel.SoftwareUpdate.RetrievingChangeLogFailed, x => x.Value)
                    .Select(x => x ? Visibility.Visible : Visibility.Collapsed)
                    .ObserveOn(RxApp.MainThreadScheduler).BindTo(this, x => x.loadingReleaseNotesFailedGrid.Visibility));

                // Show or hide the release notes
                d(this.WhenAny(x => x.ViewModel.SoftwareUpdate.RetrievingChangeLogFailed, x => x.Value)
                    .Select(x => x ? Visibility.Collapsed : Visibility.Visible)
                    .ObserveOn(RxApp.MainThreadScheduler).BindTo(this, x => x.releaseNotesScrollView.Visibility));

                // Bound through BindCommand, like the log and support buttons.
                d(this.BindCommand(ViewModel, vm => vm.ShowChangeLogCommand, v => v.openReleaseNotesInBrowserButton));
            });
        }
    }
}
