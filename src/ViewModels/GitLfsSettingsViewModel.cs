/*
 * Keeps an editable list of Git LFS attribute entries for a repository settings tab. UpdateView
 * loads the entries through the git client and replaces the list on the main thread. The add and
 * remove commands edit that list and set a modified flag. SaveSettings writes the list back only
 * when it was changed and the last load succeeded. A failed load leaves the list empty and blocks
 * saving until a later load succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.RepositoryConnections;
using NLog;
using ReactiveUI;
using Splat;

namespace GitHub.ViewModels
{
    public class GitLfsSettingsViewModel : SettingsTabViewModel
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set by adding or removing an entry; cleared by each load and by a successful save.
        /// </summary>
        bool hasBeenModified = false;
        /// <summary>
        /// Copied from the result of the most recent UpdateView; while true, SaveSettings writes
        /// nothing.
        /// </summary>
        bool loadFailed = false;
        ReactiveList<GitLfsAttributeEntry> lfsAttributes;
        string newAttributeFilePattern;

        public ReactiveList<GitLfsAttributeEntry> LfsAttributes
        {
            get { return lfsAttributes; }
            private set { this.RaiseAndSetIfChanged(ref lfsAttributes, value); }
        }

        public string NewAttributeFilePattern
        {
            get { return newAttributeFilePattern; }
            set { this.RaiseAndSetIfChanged(ref newAttributeFilePattern, value); }
        }

        public ReactiveCommand<Unit> RemoveAttribute { get; private set; }
        public ReactiveCommand<Unit> AddAttribute { get; private set; }
        public ReactiveCommand<object> ScrollAttributesListToBottom { get; private set; }
        public ReactiveCommand<Unit> ReadMore { get; private set; }

        public GitLfsSettingsViewModel(IRepositoryModel repository, IGitClient gitClient,
            ReactiveCommand<Unit> cancelCommand, IBrowser browser)
            : base(repository, gitClient, cancelCommand)
        {
            LfsAttributes = new ReactiveList<GitLfsAttributeEntry>();

            // AddAttribute is enabled only while the pattern passes CanAttributeBeCreated,
            // re-checked whenever the pattern text changes.
            var canAddAttribute = this.WhenAny(x => x.NewAttributeFilePattern, x => CanAttributeBeCreated(x.Value));
            AddAttribute = ReactiveCommand.CreateAsyncObservable(canAddAttribute, x => AddAttributeImpl(NewAttributeFilePattern));
            RemoveAttribute = ReactiveCommand.CreateAsyncObservable(x => RemoveItemImpl(x as GitLfsAttributeEntry));
            ScrollAttributesListToBottom = ReactiveCommand.Create();
            ReadMore = ReactiveCommand.CreateAsyncObservable(_ => {
                browser.OpenUrl("https://git-lfs.github.com/");
                return Observable.Return(Unit.Default);
            });
        }

        bool CanAttributeBeCreated(string pathSpec)
        {
            // For example "*.psd" is accepted, but "my file.bin" is rejected because it has a
            // space. Duplicates are checked only against entries in the root .gitattributes,
            // ignoring case, so "*.PSD" counts as a duplicate of "*.psd".
            if (string.IsNullOrWhiteSpace(pathSpec) || pathSpec.Contains(" "))
                return false;

            var strcmp = StringComparer.OrdinalIgnoreCase;
            return !LfsAttributes.Any(x =>
                strcmp.Equals(x.RelativeAttributesFileName, ".gitattributes") &&
                strcmp.Equals(x.PathSpec, pathSpec));
        }

        IObservable<Unit> AddAttributeImpl(string pathSpec)
        {
            Ensure.ArgumentNotNull(pathSpec, "pathSpec");

            // Deferred so the list is edited when the command runs, not when the observable is
            // built. Clearing the pattern afterwards disables AddAttribute until new text is
            // typed.
            return Observable.Defer(() => {
                var item = new GitLfsAttributeEntry(Repository.LocalWorkingDirectory, ".gitattributes", pathSpec);
                LfsAttributes.Add(item);
                hasBeenModified = true;
                NewAttributeFilePattern = "";

                // Finishes only after the scroll command has run, so the view can bring the new
                // last entry into sight.
                return ScrollAttributesListToBottom.ExecuteAsync().SelectUnit();
            });
        }

        IObservable<Unit> RemoveItemImpl(GitLfsAttributeEntry item)
        {
            Ensure.ArgumentNotNull(item, "item");

            return Observable.Defer(() => {
                LfsAttributes.Remove(item);
                hasBeenModified = true;
                return Observable.Return(Unit.Default);
            });
        }

        protected override IObservable<Unit> UpdateView(RepositorySettings settings)
        {
            // Set inside Catch and read in Do, so a load error yields an empty list and a flag
            // instead of an error for the caller.
            var failed = false;
            return GitClient.LoadGitLfsAttributeEntries(Repository)
                .Catch<GitLfsAttributeEntry, Exception>(ex => {
                    log.Warn("Failed loading Git LFS attributes", ex);
                    failed = true;
                    return Observable.Empty<GitLfsAttributeEntry>();
                })
                .ToList()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(attributes => {
                    NewAttributeFilePattern = "";
                    hasBeenModified = false;
                    loadFailed = failed;

                    // Suppressing notifications gives the view one reset instead of a notification
                    // for each entry.
                    using (LfsAttributes.SuppressChangeNotifications()) {
                        LfsAttributes.Clear();
                        LfsAttributes.AddRange(attributes);
                    }
                })
                .AsCompletion();
        }

        public override IObservable<Unit> SaveSettings()
        {
            return Observable.Defer(() => {
                if (hasBeenModified && !loadFailed) {
                    // The modified flag is cleared only when the save succeeds. On failure the
                    // error is shown to the user and the flag stays set, so the next save tries
                    // again.
                    return GitClient.SaveGitLfsAttributes(Repository, LfsAttributes).Do(_ => {
                        hasBeenModified = false;
                    })
                    .Catch<Unit, Exception>(ex => {
                        log.Warn("Failed saving git lfs entries", ex);
                        return StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.SaveRepositorySettingsFailed).AsCompletion();
                    })
                    .AsCompletion();
                }
                return Observable.Return(Unit.Default);
            });
        }
    }
}
