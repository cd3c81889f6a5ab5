/*
 * User settings with fixed sample values that report themselves as loaded immediately. Values not
 * set in the constructor keep their defaults: RefreshIntervalSeconds is 0, UseRebaseForPulls is
 * false and CustomShell is null. The clear and auto-save methods do nothing, and the save and
 * refresh methods yield null.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Caliburn.Micro;
using GitHub.Api;
using GitHub.Helpers;
using GitHub.ViewModels;
using NullGuard;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.SampleData
{
    public class UserSettingsDesigner : ReactiveObject, IUserSettings
    {
        public UserSettingsDesigner()
        {
            // Observable.Return emits this instance once as soon as it is subscribed to and then
            // completes, so loaders don't wait.
            Loaded = Observable.Return(this);

            BaseRepositoryDirectory = @"c:\users\jdoe\documents\github";
            CreateNewReposAsPrivate = true;
            DefaultGitShell = "PowerShell";
            HasRunWelcomeWizard = true;
            PushNewReposToGitHub = true;
            ShowDragInReposHelp = true;
        }

        public bool UseRebaseForPulls { get; set; }
        public string BaseRepositoryDirectory { get; set; }
        public bool CreateNewReposAsPrivate { get; set; }
        public string CustomShell { get; set; }
        public string DefaultGitShell { get; set; }
        public bool HasRunWelcomeWizard { get; set; }
        public bool PushNewReposToGitHub { get; set; }
        public int RefreshIntervalSeconds { get; set; }
        public IObservable<IUserSettings> Loaded { get; private set; }
        public bool ShowDragInReposHelp { get; set; }

        public void Clear()
        {
        }

        /// <summary>
        /// Like Refresh, this returns null rather than an observable, so its result can't be
        /// subscribed to.
        /// </summary>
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
    }
}
