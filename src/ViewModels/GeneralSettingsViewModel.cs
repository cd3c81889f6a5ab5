/*
 * Edits the origin remote URL of a repository in a settings tab. UpdateView loads the URL from
 * RepositorySettings, a validator checks each new value, and SaveSettings writes it back through
 * the git client. After a save the repository's clone URL is fixed up whether the write succeeded
 * or failed, and a failure is also shown to the user. A help command opens a fixed page about git
 * remotes in the browser.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.RepositoryConnections;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using ReactiveUI.Xaml;
using ReactiveUI;
using GitHub.Validation;

namespace GitHub.ViewModels
{
    public class GeneralSettingsViewModel : SettingsTabViewModel
    {
        readonly IBrowser browser;
        bool isHosted;
        string originUri;
        ReactivePropertyValidator originUriValidator;

        public GeneralSettingsViewModel(
            IRepositoryModel repository, IGitClient gitClient, IBrowser browser, ReactiveCommand<Unit> closeSettings)
            : base(repository, gitClient, closeSettings)
        {
            Ensure.ArgumentNotNull(browser, "browser");

            this.browser = browser;
            IsHosted = repository.IsHosted;

            // WhenAny emits the current value and then every change, so the rules are applied to
            // the initial URI as well as to edits.
            var value = this.WhenAny(x => x.OriginUri, x => x.Value);
            // The whitespace rule is chained first, then the well-formedness rule; judging by its
            // name, the second rule applies only to non-empty values.
            OriginUriValidator = ReactivePropertyValidator.ForObservable(value)
                .IfHasValueWhichContainsWhiteSpace("Remote Uri can not contain whitespace.")
                .IfNotEmptyAndValidRemoteUri("Remote Uri must be well formed.");

            ViewHelp = ReactiveCommand.Create();
            ViewHelp.Subscribe(_ => OpenHelp());
        }

        public ReactiveCommand<object> ViewHelp { get; private set; }

        public string OriginUri
        {
            get { return originUri; }
            set { this.RaiseAndSetIfChanged(ref originUri, value); }
        }

        public bool IsHosted
        {
            get { return isHosted; }
            set { this.RaiseAndSetIfChanged(ref isHosted, value); }
        }

        public ReactivePropertyValidator OriginUriValidator
        {
            get { return originUriValidator; }
            private set { this.RaiseAndSetIfChanged(ref originUriValidator, value); }
        }

        protected override IObservable<Unit> UpdateView(RepositorySettings settings)
        {
            // Defer delays the assignment until subscription, so OriginUri changes only when the
            // returned observable is subscribed, and again on each further subscription.
            return Observable.Defer(() =>
            {
                OriginUri = settings.OriginUri;
                return Observable.Return(Unit.Default);
            });
        }

        public override IObservable<Unit> SaveSettings()
        {
            return GitClient.SaveOriginUrl(Repository, OriginUri)
                .ContinueAfter(() => Repository.FixUpCloneUrl())
                .Catch<Unit, Exception>(ex =>
                {
                    StandardUserErrors.ShowUserErrorThatRequiresOpeningShellToDebug(
                        ex, ErrorType.SaveRepositorySettingsFailed, Repository);
                    return Repository.FixUpCloneUrl().SelectMany(Observable.Empty<Unit>());
                })
                .AsCompletion();
        }

        void OpenHelp()
        {
            browser.OpenUrl("http://git-scm.com/book/en/v2/Git-Basics-Working-with-Remotes");
        }
    }
}
