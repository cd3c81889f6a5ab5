/*
 * Sample software update screen offering version 0.9.1 against a running 0.8.1, with two changelog
 * entries built in the constructor. Only UpdateVersion, CurrentVersionString and LatestReleases
 * get values. The commands, ChangeLog, the status text and the progress and failure flags stay at
 * their defaults, so no check in progress, failure or restart is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Security;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.Validation;
using Octokit;
using ReactiveUI;
using GitHub.Primitives;
using GitHub.ViewModels;

namespace GitHub.SampleData
{
    [ExcludeFromCodeCoverage]
    public class SoftwareUpdateViewModelDesigner : ReactiveScreen, ISoftwareUpdateViewModel
    {
        public SoftwareUpdateViewModelDesigner()
        {
            UpdateVersion = new Version("0.9.1");
            CurrentVersionString = "You are currently running: 0.8.1 (SHORTSHA).";
            // A List exposed as an ICollection, ordered 0.8.2 then 0.9.1. The second entry's
            // version string matches UpdateVersion, but nothing here links the two, so change both
            // together.
            LatestReleases = new List<ChangeLogEntry>
            {
                new ChangeLogEntry { Version = "0.8.2", Description="Major Release with plenty of goodies", Changes = new List<string> { "Amazing new feature.", "Fix all of the bugs." } },
                new ChangeLogEntry { Version = "0.9.1", Description="Minor Release with plenty of bug fixes", Changes = new List<string> { "Amazing new feature.", "Fix all of the bugs." } }
            };
        }

        public bool ShowBackButton { get; set; }

        public bool IsUpdateCheckInProgress { get; set; }

        public string UpdateCheckStatus { get; set; }

        public ICollection<ChangeLogEntry> LatestReleases { get; private set; }

        public bool UpdateAvailableAndDownloaded { get; set; }

        public bool UpdateFailed { get; private set; }

        public Version UpdateVersion { get; set; }

        public string CurrentVersionString { get; private set; }

        public ReactiveCommand<object> RestartCommand { get; private set; }

        public ReactiveCommand<object> CheckForUpdatesCommand { get; private set; }

        public ChangeLog ChangeLog { get; private set; }

        public bool RetrievingChangeLogFailed { get; private set; }
    }
}
