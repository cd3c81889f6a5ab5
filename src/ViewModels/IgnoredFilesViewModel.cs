/*
 * Backs a settings tab that edits a repository's ignore rules as one text. UpdateView copies the
 * loaded settings text into GitIgnore. The user then edits that text or replaces it with the
 * default rules from the configuration provider. SaveSettings writes GitIgnore back through the
 * git client. HasGitIgnore follows GitIgnore, and a second command opens a page of example rules
 * in the browser.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.RepositoryConnections;
using NLog;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public class IgnoredFilesViewModel : SettingsTabViewModel
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly IBrowser browser;
        readonly IGitClient gitClient;
        readonly IRepositoryModel repository;

        private string gitIgnore;
        private readonly ObservableAsPropertyHelper<bool> hasGitIgnore;

        public IgnoredFilesViewModel(IRepositoryModel repository,
            IGitClient gitClient,
            IBrowser browser,
            IDefaultGitConfigurationProvider configProvider,
            ReactiveCommand<Unit> closeSettings)
            : base(repository, gitClient, closeSettings)
        {
#pragma warning disable CS0618 // Type or member is obsolete
            Ensure.ArgumentNotNull(browser, "browser");
            Ensure.ArgumentNotNull(configProvider, nameof(configProvider));
            Ensure.ArgumentNotNull(repository, nameof(repository));
            Ensure.ArgumentNotNull(gitClient, nameof(gitClient));
#pragma warning restore CS0618 // Type or member is obsolete

            this.browser = browser;
            this.repository = repository;
            this.gitClient = gitClient;

            // False for null, empty or whitespace-only text, and recomputed on each change of
            // GitIgnore.
            hasGitIgnore = this.WhenAny(x => x.GitIgnore, x => !String.IsNullOrWhiteSpace(x.Value))
                .ToProperty(this, x => x.HasGitIgnore);

            // Defer inside SelectMany re-reads the defaults on every run. Because the Catch sits
            // inside, one failed read ends only that run and leaves the command's subscription
            // alive.
            AddDefaultGitIgnore = ReactiveCommand.Create();
            // Each run replaces whatever rules are being edited with the default rules. A failed
            // read is only logged, and GitIgnore keeps its current text.
            AddDefaultGitIgnore
                .SelectMany(x => Observable.Defer(() => configProvider.GetDefaultGitIgnore())
                    .Catch<string, Exception>(ex =>
                    {
                        log.Error("Could not read default git ignore file", ex);
                        return Observable.Empty<string>();
                    }))
                .Subscribe(x => GitIgnore = x);

            ViewExamples = ReactiveCommand.Create();
            ViewExamples.Subscribe(_ => OpenExamples());
        }

        public ReactiveCommand<object> AddDefaultGitIgnore { get; private set; }
        public ReactiveCommand<object> ViewExamples { get; private set; }

        public bool HasGitIgnore
        {
            get { return hasGitIgnore.Value; }
        }

        public string GitIgnore
        {
            get { return gitIgnore; }
            // Notifies only when the value differs, and that notification is what updates
            // HasGitIgnore.
            set { this.RaiseAndSetIfChanged(ref gitIgnore, value); }
        }

        protected override IObservable<Unit> UpdateView(RepositorySettings settings)
        {
            // Deferred so the assignment happens when the returned observable is subscribed, not
            // when UpdateView is called.
            return Observable.Defer(() =>
                {
                    GitIgnore = settings.GitIgnore;
                    return Observable.Return(Unit.Default);
                });
        }

        public override IObservable<Unit> SaveSettings()
        {
            // A failed save is shown to the user and replaced with a normal result, so the
            // returned observable doesn't error for callers.
            return gitClient.SaveGitIgnoreFile(repository, GitIgnore)
                .Catch<Unit, Exception>(ex =>
                                        {
                                            ex.ShowUserErrorThatRequiresOpeningShellToDebug(
                                                ErrorType.SaveRepositorySettingsFailed,
                                                repository);
                                            return Observable.Return(Unit.Default);
                                        })
                .AsCompletion();
        }

        private void OpenExamples()
        {
            // Opens the public gitignore templates repository on GitHub.
            browser.OpenUrl(@"https://github.com/github/gitignore");
        }
    }
}
