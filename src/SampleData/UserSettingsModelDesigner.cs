/*
 * Sample user settings holding a base repository directory, PowerShell as the default shell, and
 * HasRunWelcomeWizard and ShowDragInReposHelp set true. Every other setting keeps its default,
 * including a RefreshIntervalSeconds of zero. Clear and SetUpAutoSave do nothing, ForceSave and
 * Refresh return null instead of an observable, and nothing is stored anywhere.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.ViewModels;
using ReactiveUI;
using GitHub.Models;

namespace GitHub.SampleData
{
    [ExcludeFromCodeCoverage]
    public class UserSettingsModelDesigner : ReactiveObject, IUserSettingsModel
    {
        public UserSettingsModelDesigner()
        {
            BaseRepositoryDirectory = @"c:\users\sampleuser\documents\github";
            DefaultGitShell = "PowerShell";
            HasRunWelcomeWizard = true;
            ShowDragInReposHelp = true;
        }

        public string BaseRepositoryDirectory { get; set; }

        public string DefaultGitIgnore { get; set; }

        public string CustomShell { get; set; }

        public string DefaultGitShell { get; set; }

        public bool HasRunWelcomeWizard { get; set; }

        public bool HasSeenTutorial { get; set; }

        public bool SendUsageData { get; set; }

        public int RefreshIntervalSeconds { get; set; }

        public bool ShowDragInReposHelp { get; set; }

        public void Clear()
        {
        }

        public IObservable<Unit> ForceSave()
        {
            return null;
        }

        public void SetUpAutoSave()
        {
        }

        public IObservable<Unit> Refresh()
        {
            return null;
        }

        /// <summary>
        /// Returns the property exactly as stored, with no normalisation or fallback. If
        /// BaseRepositoryDirectory has been set to null, this returns null.
        /// </summary>
        public string GetBaseRepositoryPath()
        {
            return BaseRepositoryDirectory;
        }

        public string Theme { get; set; }

        public bool DeveloperPathsEnabled { get; set; }
    }
}
