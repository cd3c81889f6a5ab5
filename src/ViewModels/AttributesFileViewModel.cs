/*
 * Holds the editable text of a repository's attributes file for a settings tab, filling it from
 * loaded settings and writing it back through the git client. HasGitAttributes follows the text
 * reactively, the recommended-attributes command overwrites the text with provider defaults, and
 * the help command opens a page in the browser. Save failures are shown to the user and turned
 * into an empty sequence rather than an error.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.RepositoryConnections;
using ReactiveUI;
using GitHub.Extensions;

namespace GitHub.ViewModels
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable",
        Justification = "Observables are automatically disposed OnComplete")]
    public class AttributesFileViewModel : SettingsTabViewModel
    {
        readonly IBrowser browser;
        readonly IRepositoryModel repository;
        readonly IGitClient gitClient;
        string gitAttributes;
        readonly ObservableAsPropertyHelper<bool> hasGitAttributes;

        public AttributesFileViewModel(IRepositoryModel repository, IGitClient gitClient, IBrowser browser, IDefaultGitConfigurationProvider defaultConfigs, ReactiveCommand<Unit> cancelCommand)
            : base(repository, gitClient, cancelCommand)
        {
            Ensure.ArgumentNotNull(repository, nameof(repository));
            Ensure.ArgumentNotNull(gitClient, nameof(gitClient));
            Ensure.ArgumentNotNull(browser, nameof(browser));
            Ensure.ArgumentNotNull(defaultConfigs, nameof(defaultConfigs));

            this.repository = repository; this.gitClient = gitClient; this.browser = browser;
            // Whitespace-only text counts as having no attributes, so "  \n" makes
            // HasGitAttributes false.
            hasGitAttributes = this.WhenAny(x => x.GitAttributes, x => !string.IsNullOrWhiteSpace(x.Value))
                                       .ToProperty(this, x => x.HasGitAttributes);
            ViewHelp = ReactiveCommand.Create();
            ViewHelp.Subscribe(_ => OpenHelp());
            AddRecommendedGitAttributes = ReactiveCommand.Create();
            // Each execution fetches the defaults and replaces the whole current text with them,
            // discarding any edits rather than merging.
            AddRecommendedGitAttributes
                .SelectMany(x => defaultConfigs.GetDefaultGitAttributes())
                .Subscribe(x => GitAttributes = x);
        }

        public ReactiveCommand<object> AddRecommendedGitAttributes { get; private set; }
        public ReactiveCommand<object> ViewHelp { get; private set; }

        public bool HasGitAttributes
        {
            get { return hasGitAttributes.Value; }
        }

        public string GitAttributes
        {
            get { return gitAttributes; }
            set { this.RaiseAndSetIfChanged(ref gitAttributes, value); }
        }

        /// <summary>
        /// Copies the loaded value into the editable property and reports one value immediately,
        /// since nothing here is asynchronous.
        /// </summary>
        protected override IObservable<Unit> UpdateView(RepositorySettings settings)
        {
            GitAttributes = settings.GitAttributes;
            return Observable.Return(Unit.Default);
        }

        public override IObservable<Unit> SaveSettings()
        {
            // Results move to the main thread before the catch, so the error dialog is raised on
            // the UI thread, and the catch returns empty so callers see the save finish instead of
            // fail.
            return gitClient.SaveGitAttributesFile(repository, GitAttributes)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Catch<Unit, Exception>(ex =>
                {
                    ex.ShowUserErrorThatRequiresOpeningShellToDebug(ErrorType.SaveRepositorySettingsFailed, repository);
                    return Observable.Empty<Unit>();
                }).AsCompletion();
        }

        void OpenHelp()
        {
            browser.OpenUrl("https://help.vendor.example/articles/dealing-with-line-endings");
        }
    }
}
