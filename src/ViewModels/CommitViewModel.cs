/*
 * A commit row view model that copies the commit's fixed data from the model when it is built,
 * then fills in the slower parts (formatted message inlines, avatar, file count, file list and
 * relative time) from observables wired up on activation. Every subscription made on activation is
 * handed to the WhenActivated callback, so deactivation disposes it. The message and avatar are
 * requested again only while their property is null. The file count is requested again only until
 * a count has arrived. The file list loads only when the list is expanded while FilesInCommit is
 * still null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media.Imaging;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public class CommitViewModel : ReactiveObject, ICommitViewModel
    {
        readonly IRepositoryModel repositoryModel;
        readonly ICommitModel model;
        readonly ICommittedFileForklift fileForklift;
        BitmapSource avatar;
        IReactiveList<InlineModel> messageModel;
        int filesInCommitCount;
        bool canShowFileCount;
        IEnumerable<ICommittedFileViewModel> filesInCommit;
        bool isFileListExpanded;
        string relativeCommitTime;
        ICommittedFileViewModel selectedFile;

        public ViewModelActivator Activator { get; private set; }

        /// <summary>
        /// Null arguments are rejected before anything is stored, and everything the model can give
        /// synchronously is copied here so bindings have values before activation.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        public CommitViewModel(IRepositoryModel repository, ICommitModel commitModel, ICommittedFileForklift committedFileForklift,
            IAvatarProvider avatarProvider, IInlineTextProvider inlineTextProvider)
        {
            Ensure.ArgumentNotNull(repository, "repository");
            Ensure.ArgumentNotNull(commitModel, "commitModel");
            Ensure.ArgumentNotNull(committedFileForklift, "committedFileLoader");
            Ensure.ArgumentNotNull(avatarProvider, "avatarProvider");
            Ensure.ArgumentNotNull(inlineTextProvider, "inlineTextProvider");

            repositoryModel = repository;
            model = commitModel;
            fileForklift = committedFileForklift;
            Activator = new ViewModelActivator();

            UpdateCommitTime = ReactiveCommand.Create();

            ParentCount = Model.ParentCount;
            Sha = Model.Sha;
            ShortSha = Model.Sha.ShortSha;
            Author = Model.Author;
            CommitMessage = Model.Message;
            MessageFirstLine = Model.Message.Summary;
            MessageDetails = Model.Message.Details;
            ToolTip = Model.ToolTip;
            // The committer date is preferred over the author date; if both are null the text is
            // "unknown".
            FriendlyRelativeCommitTime = GetFriendlyRelativeCommitTime(Model.CommitterDate ?? Model.AuthorDate);

            // Captured by the activation closure, which is created once, so this flag persists
            // across activations of the same instance.
            var hasBeenActivated = false;
            this.WhenActivated(d =>
            {
                if (MessageModel == null)
                {
                    // The raw first line as a single plain inline, shown before translation
                    // finishes and used alone when the line is blank.
                    var emptyMessageModel = new InlineModel[] { new TextInlineModel(MessageFirstLine) };
                    // Defer delays the Translate call until subscription, and StartWith puts the
                    // plain text up at once; the translated inlines then replace it.
                    d(Observable.Defer(() => string.IsNullOrWhiteSpace(MessageFirstLine)
                            ? Observable.Return(emptyMessageModel)
                            : inlineTextProvider.Translate(MessageFirstLine, false))
                        .StartWith(emptyMessageModel)
                        .Select(results => new ReactiveList<InlineModel>(results))
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(x => MessageModel = x));
                }

                if (Avatar == null)
                {
                    // Waits for the first non-blank email and fetches one avatar for it; the
                    // default bitmap is emitted first, synchronously, because StartWith follows
                    // ObserveOn.
                    d(this.WhenAnyValue(x => x.Model.Email)
                        .Where(x => !string.IsNullOrWhiteSpace(x))
                        .Take(1)
                        .SelectMany(avatarProvider.GetAvatar)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .StartWith(avatarProvider.DefaultUserBitmapImage)
                        .Subscribe(x => Avatar = x));

                    // Clearing the avatar on deactivation makes the null check above pass again,
                    // so the next activation fetches it anew.
                    d(Disposable.Create(() => Avatar = null));
                }

                if (!hasBeenActivated)
                {
                    // On failure a warning is logged and 0 is reported. The flag is set only when
                    // a value arrives, so deactivating before then causes a new request on the
                    // next activation.
                    d(fileForklift.GetFileCount(Model, repositoryModel)
                        .CatchMissingRepositoryAndThrowUserError()
                        .Catch<int, Exception>(e =>
                        {
                            log.Warn("Error occurred while retrieving file count", e);
                            return Observable.Return(0);
                        })
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(x =>
                        {
                            FilesInCommitCount = x;
                            // The count is shown only for more than one file, e.g. 1 gives false
                            // and 3 gives true.
                            CanShowFileCount = x > 1;
                            hasBeenActivated = true;
                        }));
                }

                // While FilesInCommit is null this forwards every IsFileListExpanded value. Once
                // files are loaded, Switch moves to an empty stream, so later expand toggles no
                // longer start loads.
                var expandedWhileNotLoaded = this.WhenAnyValue(x => x.FilesInCommit)
                    .Select(x => x != null)
                    .Select(hasLoadedFiles => hasLoadedFiles
                        ? Observable.Empty<bool>()
                        : this.WhenAnyValue(x => x.IsFileListExpanded))
                    .Switch();

                // Each expansion starts a load; the Switch below drops an unfinished earlier load
                // when a new one starts, e.g. collapsing and expanding again before the first load
                // returns.
                d(expandedWhileNotLoaded
                    .Where(isFileListExpanded => isFileListExpanded)
                    .Select(_ =>
                        LoadFilesInCommit()
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Do(committedFiles => FilesInCommit = committedFiles)
                        .SelectUnit()
                        .Catch<Unit, Exception>(ex =>
                        {
                            // Collapsing the list while FilesInCommit is still null lets the user
                            // expand again to retry. The catch ends in IgnoreElements, so the
                            // error never reaches the bare Subscribe.
                            IsFileListExpanded = false;
                            log.Warn("Error occurred while retrieving loading files", ex);
                            return StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.CommitFilesLoadFailed)
                                .SelectUnit()
                                .IgnoreElements();
                        }))
                    .Switch()
                    .Subscribe());

                // Each execution of UpdateCommitTime recomputes the text from the clock.
                // DistinctUntilChanged skips unchanged strings, and StartWith refreshes it on
                // every activation.
                d(UpdateCommitTime
                    .Select(_ => GetFriendlyRelativeCommitTime(Model.CommitterDate ?? Model.AuthorDate))
                    .DistinctUntilChanged(StringComparer.Ordinal)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .StartWith(GetFriendlyRelativeCommitTime(Model.CommitterDate ?? Model.AuthorDate))
                    .Subscribe(x => FriendlyRelativeCommitTime = x));
            });
        }

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();


        /// <summary>
        /// Executed from outside; its parameter is ignored and it only triggers the time refresh
        /// above.
        /// </summary>
        public ReactiveCommand<object> UpdateCommitTime { get; private set; }

        /// <summary>
        /// Also called by the expansion pipeline; repository-missing errors are turned into user
        /// errors here.
        /// </summary>
        public IObservable<IReadOnlyList<CommittedFileViewModel>> LoadFilesInCommit()
        {
            return fileForklift.LiftIncludedFiles(Model, repositoryModel).CatchMissingRepositoryAndThrowUserError();
        }

        /// <summary>
        /// Plain auto-property, so setting it raises no change notification.
        /// </summary>
        public bool IsSelected { get; set; }

        public Sha Sha { get; private set; }
        public string ShortSha { get; private set; }
        public string Author { get; private set; }

        public BitmapSource Avatar
        {
            get { return avatar; }
            private set { this.RaiseAndSetIfChanged(ref avatar, value); }
        }

        public IReactiveList<InlineModel> MessageModel
        {
            get { return messageModel; }
            private set { this.RaiseAndSetIfChanged(ref messageModel, value); }
        }

        public string MessageFirstLine { get; private set; }
        public string MessageDetails { get; private set; }
        public int ParentCount { get; private set; }

        public int FilesInCommitCount
        {
            get { return filesInCommitCount; }
            private set { this.RaiseAndSetIfChanged(ref filesInCommitCount, value); }
        }

        public bool CanShowFileCount
        {
            get { return canShowFileCount; }
            private set { this.RaiseAndSetIfChanged(ref canShowFileCount, value); }
        }

        public IEnumerable<ICommittedFileViewModel> FilesInCommit
        {
            get { return filesInCommit; }
            private set { this.RaiseAndSetIfChanged(ref filesInCommit, value); }
        }

        public bool IsFileListExpanded
        {
            get { return isFileListExpanded; }
            set { this.RaiseAndSetIfChanged(ref isFileListExpanded, value); }
        }

        public string FriendlyRelativeCommitTime
        {
            get { return relativeCommitTime; }
            private set { this.RaiseAndSetIfChanged(ref relativeCommitTime, value); }
        }

        public CommitMessage CommitMessage { get; private set; }
        public string ToolTip { get; private set; }

        public ICommittedFileViewModel SelectedFile
        {
            get { return selectedFile; }
            set { this.RaiseAndSetIfChanged(ref selectedFile, value); }
        }

        public ICommitModel Model => model;

        /// <summary>
        /// "Now" comes from the given scheduler or the main thread scheduler. Days use integer
        /// division: 800 days gives "2 years ago", 75 days gives "2 months ago". Under a minute
        /// gives "just now", and so does a date in the future, since every component of a negative
        /// delta is at most zero.
        /// </summary>
        static string GetFriendlyRelativeCommitTime(DateTimeOffset? dt, IScheduler scheduler = null)
        {
            if (!dt.HasValue)
            {
                return "unknown";
            }

            scheduler = scheduler ?? RxApp.MainThreadScheduler;
            var now = scheduler.Now;
            var delta = now - dt.Value;

            if (delta.Days >= 365)
            {
                return FormatRelativeDateComponent(delta.Days / 365, "year", "years");
            }
            // For 360 to 364 days, dividing by 30 would give 12 months, so "1 year ago" is
            // reported instead.
            if (delta.Days >= 360)
            {
                return FormatRelativeDateComponent(1, "year", "years");
            }
            if (delta.Days >= 30)
            {
                return FormatRelativeDateComponent(delta.Days / 30, "month", "months");
            }
            if (delta.Days > 0)
            {
                return FormatRelativeDateComponent(delta.Days, "day", "days");
            }
            if (delta.Hours > 0)
            {
                return FormatRelativeDateComponent(delta.Hours, "hour", "hours");
            }
            if (delta.Minutes > 0)
            {
                return FormatRelativeDateComponent(delta.Minutes, "minute", "minutes");
            }

            return "just now";
        }

        /// <summary>
        /// The singular form is used only for exactly 1, e.g. "1 day ago" but "3 days ago". N0 with
        /// the invariant culture adds group separators to large values.
        /// </summary>
        static string FormatRelativeDateComponent(int value, string singular, string plural)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:N0} {1} ago", value, value == 1 ? singular : plural);
        }
    }
}
