/*
 * Builds the details pane for one selected commit: its hash, author, avatar, message lines, host
 * labels, changed-file list and commands. Nearly every displayed value is an
 * ObservableAsPropertyHelper fed by one shared stream that fires when the selected commit's Sha
 * changes. Selecting a commit clears Files and streams the new commit's files in on a dispatcher
 * scheduler, cancelling any load still running for the previous commit. The ExpandAll tri-state
 * and each file's IsExpanded flag are kept in step in both directions, and file additions plus the
 * end-of-load handling run on one scheduler cached for all instances.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Threading;
using ReactiveUI;
using ReactiveUI.Xaml;
using GitHub.Models;
using GitHub.Api;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.UI;
using NLog;
using System.Windows.Media.Imaging;

namespace GitHub.ViewModels
{
    public class SelectedCommitViewModel : ReactiveObject, ISelectedCommitViewModel
    {
        const string revertButtonDefaultText = "Revert";
        const string revertButtonInProgressText = "Reverting...";
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Computed once so ItemChanged notifications from Files can be filtered cheaply by
        /// comparing property names.
        /// </summary>
        static readonly string isExpandedPropertyName = ReactiveUI.Reflection.SimpleExpressionToPropertyName<ICommittedFileViewModel, bool>(x => x.IsExpanded);
        /// <summary>
        /// Static, so every instance shares the scheduler that ResolveScheduler creates the first
        /// time.
        /// </summary>
        static IScheduler currentScheduler;

        ICommitViewModel selectedCommit;

        bool isMultiLineMessageShowing;
        bool isDetachedHead;
        readonly ObservableAsPropertyHelper<string> sha;
        readonly ObservableAsPropertyHelper<string> shortSha;
        readonly ObservableAsPropertyHelper<string> author;
        readonly ObservableAsPropertyHelper<BitmapSource> avatar;
        readonly ObservableAsPropertyHelper<string> messageFirstLine;
        readonly ObservableAsPropertyHelper<ReactiveList<InlineModel>> messageFirstLineModel;
        readonly ObservableAsPropertyHelper<string> messageDetails;
        readonly ObservableAsPropertyHelper<ReactiveList<InlineModel>> messageDetailsModel;
        readonly ObservableAsPropertyHelper<bool> isMultiLineMessage;
        readonly ObservableAsPropertyHelper<bool> canViewOnGitHub;
        readonly ObservableAsPropertyHelper<string> hostLabel;
        readonly ObservableAsPropertyHelper<string> viewOnHostLabel;
        bool? expandAll;
        IRepositoryModel repository;

        ReactiveList<ICommittedFileViewModel> files;
        readonly ObservableAsPropertyHelper<string> revertButtonText;
        bool isLoadingFiles;
        ReactiveCommand<Unit> revert;

        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode", Justification = "Not Urgent. We can fix when we need to change this method.")]
        public SelectedCommitViewModel(
            IRepositoryModel repository,
            IWindows windows,
            IInlineTextProvider inlineTextProvider,
            IDiffViewModelFactory diffViewModelFactory,
            IBrowser browser)
        {
            Ensure.ArgumentNotNull(repository, nameof(repository));
            Ensure.ArgumentNotNull(windows, nameof(windows));
            Ensure.ArgumentNotNull(inlineTextProvider, nameof(inlineTextProvider));
            Ensure.ArgumentNotNull(diffViewModelFactory, nameof(diffViewModelFactory));
            Ensure.ArgumentNotNull(browser, nameof(browser));

            files = new ReactiveList<ICommittedFileViewModel>() { ChangeTrackingEnabled = true };
            Repository = repository;

            // Emits the current Repository whenever the repository or its CanViewOnHost flag
            // changes, so both host labels are recomputed together.
            var host = this.WhenAny(x => x.Repository, x => x.Repository.CanViewOnHost, (x,y) => x.Value);
            hostLabel = host.Select(GetHostLabel).ToProperty(this, x => x.HostLabel);
            viewOnHostLabel = host.Select(GetViewOnHostLabel).ToProperty(this, x => x.ViewOnHostLabel);

            // Duplicate selections with the same Sha are dropped, and Publish/RefCount lets all
            // the derived properties below share one subscription to this stream.
            var currentCommit = this.WhenAny(x => x.SelectedCommit, x => x.Value)
                .WhereNotNull()
                .DistinctUntilChanged(x => x.Sha)
                .Publish()
                .RefCount();

            sha = currentCommit.Select(x => x.Sha.FullSha)
                .ToProperty(this, x => x.Sha);

            shortSha = currentCommit.Select(x => x.ShortSha)
                .ToProperty(this, x => x.ShortSha);

            author = currentCommit.Select(x => x.Author)
                .ToProperty(this, x => x.Author);

            // Watches SelectedCommit.Avatar directly rather than currentCommit, so an avatar that
            // arrives later for the same commit still updates the view; it starts as null.
            avatar = this.WhenAny(x => x.SelectedCommit.Avatar, x => x.Value)
                .ToProperty(this, x => x.Avatar, null);

            messageFirstLine = currentCommit.Select(x => x.MessageFirstLine)
                .ToProperty(this, x => x.MessageFirstLine);

            // Seeded with one plain text inline made from MessageFirstLine as it stands when the
            // constructor runs. Blank first lines are filtered out, and only then does
            // inlineTextProvider translate the text, told whether the repository has a commit URL
            // for this commit.
            messageFirstLineModel = currentCommit
                .Select(x => new { MessageFirstLine = x.MessageFirstLine, IsGitHub = Repository.GetCommitUrl(x.Model) != null })
                .Where(x => !string.IsNullOrWhiteSpace(x.MessageFirstLine))
                .SelectMany(x => inlineTextProvider.Translate(x.MessageFirstLine, x.IsGitHub))
                .StartWith(new InlineModel[]{ new TextInlineModel(MessageFirstLine) })
                .Select(results => new ReactiveList<InlineModel>(results))
                .ToProperty(this, x => x.MessageFirstLineModel);

            messageDetails = currentCommit.Select(x => x.MessageDetails)
                .ToProperty(this, x => x.MessageDetails);

            // Built the same way as the first-line model, from the message body instead.
            messageDetailsModel = currentCommit
                .Select(x => new { MessageDetails = x.MessageDetails, IsGitHub = Repository.GetCommitUrl(x.Model) != null })
                .Where(x => !string.IsNullOrWhiteSpace(x.MessageDetails))
                .SelectMany(x => inlineTextProvider.Translate(x.MessageDetails, x.IsGitHub))
                .StartWith(new InlineModel[] { new TextInlineModel(MessageDetails) })
                .Select(results => new ReactiveList<InlineModel>(results))
                .ToProperty(this, x => x.MessageDetailsModel);

            IsMultiLineMessageShowing = false;
            // The Do step makes the body visible by default whenever the commit has a non-blank
            // body, and hidden when it has none.
            isMultiLineMessage = this.WhenAny(x => x.MessageDetails, x => !string.IsNullOrWhiteSpace(x.Value))
                .Do(x => IsMultiLineMessageShowing = x)
                .ToProperty(this, x => x.IsMultiLineMessage, false);

            // Enabled only when the commit is published and the repository can build a URL for it.
            canViewOnGitHub = currentCommit.Select(commit =>
                commit.Model.IsPublished &&
                Repository.GetCommitUrl(commit.Model) != null)
                .ToProperty(this, x => x.CanViewOnGitHub, false);

            currentScheduler = ResolveScheduler();

            // When a new commit is selected, try to load the corresponding files
            currentCommit.Select(x =>
            {
                Profiler.Write("Selecting commit: " + x.ShortSha, Importance.Low);
                var message = String.Format(CultureInfo.InvariantCulture, "load files for commit {0} in repo {1}", x.ShortSha, repository.LocalWorkingDirectory);
                var sw = log.StartStopwatch(message);

                IsLoadingFiles = true;
                // Cleared before loading so the list never mixes files from two commits.
                Files.Clear();

                // Files are flattened from batches and added one at a time on the shared
                // scheduler. Both error and completion clear IsLoadingFiles and stop the timing
                // log. AsCompletion and the Catch reduce the stream to completion only, so a
                // failed load shows a user error without ending the outer subscription.
                return x.LoadFilesInCommit()
                    .SelectMany(fi => fi)
                    .ObserveOn(currentScheduler)
                    .Do(file => Files.Add(file),
                        ex => { IsLoadingFiles = false; sw.Dispose(); },
                        () => { IsLoadingFiles = false; sw.Dispose(); })
                    .AsCompletion()
                    .Catch<Unit, Exception>(ex => ex.ShowUserErrorMessage(ErrorType.CommitFilesLoadFailed).SelectUnit().IgnoreElements());
            })
            .Switch()
            .Subscribe();

            // Any change in the file count re-derives ExpandAll from the files' current IsExpanded
            // flags.
            this.WhenAny(x => x.Files.Count, x => x.Value)
                .Subscribe(_ => RefreshExpandedCount());

            // When a load finishes with exactly one file, that file is expanded automatically;
            // with zero or several, nothing is changed.
            this.WhenAny(x => x.IsLoadingFiles, x => x.Value)
                .Where(x => !x)
                .ObserveOn(currentScheduler)
                .Subscribe(x =>
                {
                    if (Files.Count == 1)
                    {
                        Files[0].IsExpanded = true;
                    }
                });

            this.WhenAnyObservable(x => x.Files.ItemChanged)
                .Where(x => x.PropertyName == isExpandedPropertyName)
                .Subscribe(_ => RefreshExpandedCount());

            // Only true or false is pushed to every file; null means a mixed state and leaves the
            // files alone.
            this.WhenAny(x => x.ExpandAll, x => x.Value)
                .Where(x => x.HasValue)
                .Subscribe(x => Files.ForEach(file => file.IsExpanded = x.Value));

            // The URL is rebuilt from SelectedCommit at execution time, and the browser call runs
            // on a thread-pool task rather than the calling thread.
            ViewOnGitHub = ReactiveCommand.CreateAsyncTask(_ => Task.Run(() => browser.OpenUrl(Repository.GetCommitUrl(SelectedCommit.Model))));
            // Can execute only while a commit is selected; its execution just returns a single
            // Unit.
            Revert = ReactiveCommand.CreateAsyncObservable(this.WhenAny(x => x.SelectedCommit, x => x.Value != null), _ => Observable.Return(Unit.Default));

            // StartWith gives the label a value before the command has run even once.
            revertButtonText = this.WhenAnyObservable(x => x.Revert.IsExecuting)
                .StartWith(false) // start in non executing state
                .Select(x => x ? revertButtonInProgressText : revertButtonDefaultText)
                .ToProperty(this, x => x.RevertButtonText);

            CopySha = ReactiveCommand.Create();
            // Copies the full Sha, not the short one.
            CopySha.Subscribe(_ => SetClipboardText(() => windows.SetClipboardText(Sha)));
        }

        static IScheduler ResolveScheduler()
        {
            if (currentScheduler != null)
            {
                return currentScheduler;
            }

            // Under a unit test runner the ReactiveUI main-thread scheduler is used; otherwise
            // work is queued at ContextIdle priority, so it waits until the dispatcher's
            // higher-priority work has run.
            currentScheduler = Splat.ModeDetector.InUnitTestRunner()
                ? RxApp.MainThreadScheduler
                : new DispatcherScheduler(
                    ResolveMainThreadDispatcher(),
                    DispatcherPriority.ContextIdle);

            return currentScheduler;
        }

        static Dispatcher ResolveMainThreadDispatcher()
        {
            // Falls back to the dispatcher of whichever thread calls this.
            var dispatcher = Dispatcher.CurrentDispatcher;
            var waitForDispatcherScheduler = RxApp.MainThreadScheduler as WaitForDispatcherScheduler;
            if (waitForDispatcherScheduler != null)
            {
                // When the ReactiveUI main-thread scheduler is a WaitForDispatcherScheduler, its
                // private _innerScheduler field is read through reflection to reach the
                // DispatcherScheduler it wraps, and that scheduler's dispatcher is used instead.
                var innerSchedulerField = typeof(WaitForDispatcherScheduler).GetField("_innerScheduler", BindingFlags.Instance | BindingFlags.NonPublic);
                var dispatcherScheduler = innerSchedulerField.GetValue(waitForDispatcherScheduler) as DispatcherScheduler;
                if (dispatcherScheduler != null)
                {
                    dispatcher = dispatcherScheduler.Dispatcher;
                }
            }
            return dispatcher;
        }

        public bool? ExpandAll
        {
            get { return expandAll; }
            set { this.RaiseAndSetIfChanged(ref expandAll, value); }
        }

        public ICommitViewModel SelectedCommit
        {
            get { return selectedCommit; }
            set { this.RaiseAndSetIfChanged(ref selectedCommit, value); }
        }

        public ReactiveList<InlineModel> MessageFirstLineModel => messageFirstLineModel.Value;

        public IRepositoryModel Repository
        {
            get { return repository; }
            private set { this.RaiseAndSetIfChanged(ref repository, value); }
        }

        public string Sha => sha.Value;
        public string ShortSha => shortSha.Value;
        public string Author => author.Value;
        public BitmapSource Avatar => avatar.Value;
        public ReactiveList<InlineModel> MessageDetailsModel => messageDetailsModel.Value;
        public string MessageFirstLine => messageFirstLine.Value;
        public string MessageDetails => messageDetails.Value;
        public bool IsMultiLineMessage => isMultiLineMessage.Value;

        public bool IsMultiLineMessageShowing
        {
            get { return isMultiLineMessageShowing; }
            set { this.RaiseAndSetIfChanged(ref isMultiLineMessageShowing, value); }
        }

        public bool CanViewOnGitHub => canViewOnGitHub.Value;

        public string ViewOnHostLabel => viewOnHostLabel.Value;
        public string HostLabel => hostLabel.Value;

        /// <summary>
        /// Maps the expanded count to the tri-state ExpandAll: all expanded gives true, none gives
        /// false, and a mix gives null. For example, one of three expanded gives null. An empty
        /// list gives count 0 equal to Files.Count 0, so the first branch wins and the result is
        /// true.
        /// </summary>
        void RefreshExpandedCount()
        {
            var count = Files.Count(x => x.IsExpanded);
            if (count == Files.Count)
            {
                ExpandAll = true;
            }
            else if (count == 0)
            {
                ExpandAll = false;
            }
            else
            {
                ExpandAll = null;
            }
        }

        static string GetHostLabel(Models.IRepositoryModel repository)
        {
            // Returns null when there is no repository, it cannot be viewed on a host, or it has
            // no web page URL.
            if (repository == null || !repository.CanViewOnHost || repository.WebPageUrl == null)
            {
                return null;
            }

            // Any host other than the GitHub.com API host is labelled as GitHub Enterprise.
            return repository.WebPageUrl.IsSameHost(ApiClient.GitHubDotComUri) ?
                "GitHub" : "GitHub Enterprise";
        }

        static string GetViewOnHostLabel(Models.IRepositoryModel repository)
        {
            if (repository == null || !repository.CanViewOnHost)
            {
                return null;
            }

            // Uses the bare host name from WebPageUrl, for example "View this commit on
            // github.com".
            return "View this commit on " + repository.WebPageUrl.Host;
        }

        public bool IsDetachedHead
        {
            get { return isDetachedHead; }
            set { this.RaiseAndSetIfChanged(ref isDetachedHead, value); }
        }

        public ReactiveList<ICommittedFileViewModel> Files
        {
            get { return files; }
            private set { this.RaiseAndSetIfChanged(ref files, value); }
        }

        public string RevertButtonText => revertButtonText.Value;

        public bool IsLoadingFiles
        {
            get { return isLoadingFiles; }
            private set { this.RaiseAndSetIfChanged(ref isLoadingFiles, value); }
        }

        public ReactiveCommand<Unit> Revert
        {
            get { return revert; }
            // The third argument is passed to RaiseAndSetIfChanged where a property name would
            // normally go.
            set { this.RaiseAndSetIfChanged(ref revert, value, revertButtonDefaultText); }
        }

        public ReactiveCommand<Unit> ViewOnGitHub { get; private set; }
        public ReactiveCommand<object> CopySha { get; private set; }

        static void SetClipboardText(Action action)
        {
            try
            {
                // The clipboard action is wrapped in Retry(3), and any exception that still
                // escapes is shown to the user as a clipboard failure instead of propagating to
                // the command.
                action.Retry(3);
            }
            catch (Exception ex)
            {
                ex.ShowUserErrorMessage(ErrorType.ClipboardFailed);
            }
        }
    }
}
