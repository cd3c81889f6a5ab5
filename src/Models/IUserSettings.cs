using System;
using System.Reactive;
using System.Runtime.Serialization;
using ReactiveUI;

namespace GitHub.Models
{
    /// <summary>
    /// Members marked DataMember are the persisted settings. Change notification lets auto-save
    /// react to edits.
    /// </summary>
    public interface IUserSettings : IReactiveNotifyPropertyChanged
    {
        [DataMember]
        bool CreateNewReposAsPrivate { get; set; }
        [DataMember]
        bool PushNewReposToGitHub { get; set; }
        [DataMember]
        bool HasRunWelcomeWizard { get; set; }
        [DataMember]
        string BaseRepositoryDirectory { get; set; }
        [DataMember]
        string DefaultGitShell { get; set; }
        /// <summary>
        /// This is only meaningful when the chosen default shell is a custom one.
        /// </summary>
        [DataMember]
        string CustomShell { get; set; }

        /// <summary>
        /// When to refresh - number of seconds.  -1 signifies never
        /// </summary>
        [DataMember]
        int RefreshIntervalSeconds { get; set; }
        /// <summary>
        /// Is true when you have encountered the drag and drop help prompt
        /// </summary>
        [DataMember]
        bool ShowDragInReposHelp { get; set; }
        /// <summary>
        /// Use rebase instead of merge - same as git config branch.*.rebase = true
        /// </summary>
        [DataMember]
        bool UseRebaseForPulls { get; set; }

        /// <summary>
        /// This event fires every time the UserSettings are loaded from
        /// database or cache. These can be used to register
        /// for changes as well as populate views and/or viewmodels.
        /// </summary>
        /// <returns>This function is also Observable that returns the settings.</returns>
        IObservable<IUserSettings> Loaded { get; }

        /// <summary>
        /// This function forces a save of the settings, overriding AutoSave.
        /// </summary>
        IObservable <Unit> ForceSave();

        /// <summary>
        /// This should be called in an override of OnActivation() to setup auto
        /// saving of the model.
        /// </summary>
        void SetUpAutoSave();

        /// <summary>
        /// This function refreshes all properties on a model with whatever is in
        /// the cache/database. This would be useful if something pushed new data, such as
        /// a background process or a mechanism like DDE or Intents
        /// </summary>
        /// <returns>An Observable that fires a Unit when the model is refreshed.</returns>
        IObservable<Unit> Refresh();

        /// <summary>
        /// This is used for unit tests to reset the object to it's newly contructed state
        /// </summary>
        void Clear();
    }
}
