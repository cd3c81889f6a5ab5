/*
 * Reactive state for an update check: progress flag and status text, the change log and latest
 * releases with a retrieval-failed flag, whether an update was downloaded or failed, its version,
 * the current version text, and commands to check again or restart.
 */
using GitHub.Models;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive;

namespace GitHub.ViewModels
{
    public interface ISoftwareUpdateViewModel : IReactiveObject
    {
        bool IsUpdateCheckInProgress { get; set; }
        string UpdateCheckStatus { get; set; }
        ChangeLog ChangeLog { get; }
        bool RetrievingChangeLogFailed { get; }
        ICollection<ChangeLogEntry> LatestReleases { get; }
        bool UpdateAvailableAndDownloaded { get; set; }
        bool UpdateFailed { get; }
        Version UpdateVersion { get; set; }
        string CurrentVersionString { get; }
        ReactiveCommand<object> CheckForUpdatesCommand { get; }
        ReactiveCommand<object> RestartCommand { get; }
    }
}
