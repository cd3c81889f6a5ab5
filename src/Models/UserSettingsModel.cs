/*
 * Mirrors one UserSettings record in observable properties. Load copies a record into the
 * properties and ToUserSettings builds one back, and every cache read and write goes through these
 * two. The isLoading flag is true only while Load runs, so the auto-save pipeline drops the change
 * notifications that loading itself raises. The constructor calls Clear, so the properties hold
 * default values until a Refresh completes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.Serialization;
using Akavache;
using GitHub.Helpers;
using NLog;
using ReactiveUI;

namespace GitHub.Models
{
    /// <summary>
    /// The user's settings, kept as one UserSettings object under UserSettings.CacheKey in the shared
    /// user-account cache. Refresh loads them, ForceSave stores them, and after SetUpAutoSave every
    /// change is stored a second after the last one.
    /// </summary>
    [Export(typeof(IUserSettingsModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UserSettingsModel : ReactiveObject, IUserSettingsModel
    {
        /// <summary>
        /// Written to only when an auto-save fails.
        /// </summary>
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Throttle waits for this much quiet after the last change. Changes at 0 s, 0.5 s and 0.8
        /// s give a single save at about 1.8 s.
        /// </summary>
        static readonly TimeSpan autoSaveDelay = TimeSpan.FromSeconds(1);

        /// <summary>
        /// The stored record lives in its UserAccount cache.
        /// </summary>
        readonly ISharedCache sharedCache;
        /// <summary>
        /// Non-null once SetUpAutoSave has run. It holds the one auto-save subscription.
        /// </summary>
        IDisposable autoSave;
        /// <summary>
        /// Read by the auto-save filter, so that values copied in by Load are not saved straight
        /// back.
        /// </summary>
        bool isLoading;

        /// <summary>
        /// Backing fields for the properties below. They are stored only through Load and
        /// ToUserSettings, so the DataMember attributes play no part in the shown storage path.
        /// </summary>
        string baseRepositoryDirectory;
        string defaultGitIgnore;
        string customShell;
        string defaultGitShell;
        bool hasRunWelcomeWizard;
        bool hasSeenTutorial;
        bool sendUsageData;
        string theme;
        bool developerPathsEnabled;

        [ImportingConstructor]
        public UserSettingsModel(ISharedCache sharedCache)
        {
            Ensure.ArgumentNotNull(sharedCache, nameof(sharedCache));

            this.sharedCache = sharedCache;
            // Fills the fields with defaults before any Refresh.
            Clear();
        }

        [DataMember]
        public string BaseRepositoryDirectory
        {
            get { return baseRepositoryDirectory; }
            // RaiseAndSetIfChanged raises Changed only when the value differs, so assigning the
            // same value does not start a save.
            set { this.RaiseAndSetIfChanged(ref baseRepositoryDirectory, value); }
        }

        [DataMember]
        public string DefaultGitIgnore
        {
            get { return defaultGitIgnore; }
            set { this.RaiseAndSetIfChanged(ref defaultGitIgnore, value); }
        }

        [DataMember]
        public string CustomShell
        {
            get { return customShell; }
            set { this.RaiseAndSetIfChanged(ref customShell, value); }
        }

        [DataMember]
        public string DefaultGitShell
        {
            get { return defaultGitShell; }
            set { this.RaiseAndSetIfChanged(ref defaultGitShell, value); }
        }

        [DataMember]
        public bool HasRunWelcomeWizard
        {
            get { return hasRunWelcomeWizard; }
            set { this.RaiseAndSetIfChanged(ref hasRunWelcomeWizard, value); }
        }

        [DataMember]
        public bool HasSeenTutorial
        {
            get { return hasSeenTutorial; }
            set { this.RaiseAndSetIfChanged(ref hasSeenTutorial, value); }
        }

        [DataMember]
        public bool SendUsageData
        {
            get { return sendUsageData; }
            set { this.RaiseAndSetIfChanged(ref sendUsageData, value); }
        }

        public string Theme
        {
            get { return theme; }
            set { this.RaiseAndSetIfChanged(ref theme, value); }
        }

        public bool DeveloperPathsEnabled
        {
            get { return developerPathsEnabled; }
            set { this.RaiseAndSetIfChanged(ref developerPathsEnabled, value); }
        }

        /// <summary>
        /// Back to the values of a new UserSettings.
        /// </summary>
        public void Clear()
        {
            Load(new UserSettings());
        }

        public IObservable<Unit> ForceSave()
        {
            // Takes its snapshot when ForceSave is called, so later changes are not part of this
            // save.
            return sharedCache.UserAccount.InsertObject(UserSettings.CacheKey, ToUserSettings());
        }

        public void SetUpAutoSave()
        {
            // A second call does nothing, so there is never more than one save pipeline.
            if (autoSave != null)
                return;

            // A failed save is logged; the next change tries again.
            autoSave = Changed
                .Where(_ => !isLoading)
                .Throttle(autoSaveDelay, RxApp.TaskpoolScheduler)
                .SelectMany(_ => ForceSave().Catch<Unit, Exception>(ex =>
                {
                    // The Catch sits inside SelectMany. Without it, one failed save would end the
                    // outer subscription and stop all later auto-saves.
                    log.Warn(ex, "Failed to save the user settings");
                    return Observable.Empty<Unit>();
                }))
                .Subscribe();
        }

        /// <summary>
        /// Loads the stored settings; with none stored, the values of a new UserSettings.
        /// </summary>
        public IObservable<Unit> Refresh()
        {
            // Defer starts the cache read on each subscription rather than at the call. Only
            // KeyNotFoundException becomes defaults, and other errors reach the subscriber. Load
            // runs before the Unit is emitted.
            return Observable.Defer(() => sharedCache.UserAccount.GetObject<UserSettings>(UserSettings.CacheKey))
                .Catch<UserSettings, KeyNotFoundException>(_ => Observable.Return(new UserSettings()))
                .Do(Load)
                .Select(_ => Unit.Default);
        }

        /// <summary>
        /// The chosen folder for repositories, or "GitHub" in the user's documents when none is set.
        /// </summary>
        public string GetBaseRepositoryPath()
        {
            // Whitespace counts as unset, so "  " gives the GitHub folder under Documents.
            return string.IsNullOrWhiteSpace(BaseRepositoryDirectory)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "GitHub")
                : BaseRepositoryDirectory;
        }

        /// <summary>
        /// Sets every property from the record. Each setter that changes a value raises Changed
        /// while isLoading is still true.
        /// </summary>
        void Load(UserSettings settings)
        {
            isLoading = true;
            // The finally clears the flag even if a setter throws. Otherwise auto-save would stay
            // off for good.
            try
            {
                BaseRepositoryDirectory = settings.BaseRepositoryDirectory;
                // The record names this field DefaultGitIgnoreFile.
                DefaultGitIgnore = settings.DefaultGitIgnoreFile;
                CustomShell = settings.CustomShell;
                DefaultGitShell = settings.DefaultGitShell;
                HasRunWelcomeWizard = settings.HasRunWelcomeWizard;
                HasSeenTutorial = settings.HasSeenTutorial;
                SendUsageData = settings.SendUsageData;
                Theme = settings.Theme;
                DeveloperPathsEnabled = settings.DeveloperPathsEnabled;
            }
            finally
            {
                isLoading = false;
            }
        }

        /// <summary>
        /// The field-for-field inverse of Load. A new setting must be added to both, or it is lost
        /// on save or on load.
        /// </summary>
        UserSettings ToUserSettings()
        {
            return new UserSettings
            {
                BaseRepositoryDirectory = BaseRepositoryDirectory,
                DefaultGitIgnoreFile = DefaultGitIgnore,
                CustomShell = CustomShell,
                DefaultGitShell = DefaultGitShell,
                HasRunWelcomeWizard = HasRunWelcomeWizard,
                HasSeenTutorial = HasSeenTutorial,
                SendUsageData = SendUsageData,
                Theme = Theme,
                DeveloperPathsEnabled = DeveloperPathsEnabled
            };
        }
    }
}
