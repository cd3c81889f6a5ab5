/*
 * User settings with change notification: repository location, gitignore and shell defaults,
 * first-run flags and the usage-data choice. Clear, ForceSave, SetUpAutoSave and Refresh persist
 * and reload them.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.Serialization;
using GitHub.Extensions;
using GitHub.Helpers;
using ReactiveUI;

namespace GitHub.Models
{
    public interface IUserSettingsModel : IReactiveNotifyPropertyChanged
    {
        [DataMember]
        string BaseRepositoryDirectory { get; set; }

        [DataMember]
        string DefaultGitIgnore { get; set; }

        [DataMember]
        string CustomShell { get; set; }

        [DataMember]
        string DefaultGitShell { get; set; }

        [DataMember]
        bool HasRunWelcomeWizard { get; set; }

        [DataMember]
        bool HasSeenTutorial { get; set; }

        [DataMember]
        bool SendUsageData { get; set; }

        void Clear();

        IObservable<Unit> ForceSave();

        void SetUpAutoSave();

        IObservable<Unit> Refresh();

        string GetBaseRepositoryPath();

        /// <summary>
        /// Theme and DeveloperPathsEnabled lack the DataMember attribute that the settings above
        /// carry.
        /// </summary>
        string Theme { get; set; }
        bool DeveloperPathsEnabled { get; set; }
    }
}
