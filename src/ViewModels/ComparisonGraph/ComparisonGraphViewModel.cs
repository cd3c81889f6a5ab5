/*
 * Connects a browser-hosted comparison graph to the app's commands. Graphs arrive on an
 * observable: the latest is exposed as a property, and each change is turned into either a full
 * redraw or an incremental diff. All drawing is sent as JavaScript strings pushed into a replaying
 * Callback subject. Public methods without JavascriptIgnore are the entry points the page calls;
 * they marshal work to the main scheduler, run the injected commands and answer through Callback.
 * Selection changes come either from those page calls or from SelectInGraph, which sends a script
 * to the page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using CefSharp;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NLog;
using ReactiveUI;
using Splat;

namespace GitHub.ViewModels.ComparisonGraph
{
    public class ComparisonGraphViewModel : ReactiveObject
    {
        readonly Func<IGraph, IBranch, IObservable<IEnumerable<ICommitModel>>> getCommits;
        readonly ReactiveCommand<Unit> sync;
        readonly ReactiveCommand<Unit> update;
        readonly Func<double, double, double, double, IObservable<Unit>> viewBranch;
        readonly ReactiveCommand<Unit> showBranchSwitcher;
        readonly ReactiveCommand<Unit> showCommitToolTip;
        readonly ReactiveCommand<Unit> hideCommitToolTip;
        /// <summary>
        /// Internal command that runs on every full redraw, so a commit fetch started by
        /// GetCommitsBefore can be dropped with TakeUntil once the graph has been redrawn.
        /// </summary>
        readonly ReactiveCommand<Unit> didRedraw;

        GraphSelection selection;
        readonly ObservableAsPropertyHelper<IGraph> comparisonGraph;
        /// <summary>
        /// Starts as Rect.Empty until ShowPopoverCallback supplies the page's coordinates.
        /// </summary>
        Rect baseBranchRect = Rect.Empty;
        bool isDevToolsWindowVisible;

        public ComparisonGraphViewModel(
            IObservable<IGraph> graphs,
            ReactiveCommand<Unit> sync,
            ReactiveCommand<Unit> update,
            Func<double, double, double, double, IObservable<Unit>> viewBranch,
            Func<IGraph, IBranch, IObservable<IEnumerable<ICommitModel>>> getCommits,
            ReactiveCommand<Unit> showBranchSwitcher,
            ReactiveCommand<Unit> showCommitToolTip,
            ReactiveCommand<Unit> hideCommitToolTip)
        {
            Ensure.ArgumentNotNull(graphs, "graphs");
            Ensure.ArgumentNotNull(sync, "sync");
            Ensure.ArgumentNotNull(update, "update");
            Ensure.ArgumentNotNull(viewBranch, "viewBranch");
            Ensure.ArgumentNotNull(showBranchSwitcher, "showBranchSwitcher");
            Ensure.ArgumentNotNull(showCommitToolTip, "showCommitToolTip");
            Ensure.ArgumentNotNull(hideCommitToolTip, "hideCommitToolTip");

            this.sync = sync;
            this.update = update;
            this.viewBranch = viewBranch;
            this.getCommits = getCommits;
            this.showBranchSwitcher = showBranchSwitcher;
            this.showCommitToolTip = showCommitToolTip;
            this.hideCommitToolTip = hideCommitToolTip;
            // Returns one Unit per execution and does nothing else; only its firing matters.
            didRedraw = ReactiveCommand.CreateAsyncObservable(_ => Observable.Return(Unit.Default));

            // Has no buffer limit, so every script sent so far is replayed to a late subscriber,
            // in order.
            Callback = new ReplaySubject<string>();

            // Tells the page to clear its commit selection, then sets Selection locally without
            // waiting for the page.
            SelectUncommittedChanges = ReactiveCommand.CreateAsyncObservable(_ => {
                Callback.OnNext("Interaction.selectCommit(null, null);");
                Selection = GraphSelection.UncommittedChanges();

                return Observable.Return(Unit.Default);
            });

            // The parameter is cast to IObservable<Unit>. The 'Syncing' script is emitted first,
            // and whatever passes AsCompletion on that observable becomes the actionComplete
            // script. Each script goes to Callback.
            ShowSyncing = ReactiveCommand.CreateAsyncObservable(syncing => (syncing as IObservable<Unit>)
                .AsCompletion()
                .Select(_ => "ComparisonGraph.actionComplete();")
                .StartWith(new[] { "ComparisonGraph.performAction('Syncing');" })
                .Do(Callback.OnNext)
                .AsCompletion());

            // A failing graph source is logged and replaced by an empty sequence, so
            // ComparisonGraph keeps its last value instead of throwing.
            comparisonGraph = graphs
                .Catch<IGraph, Exception>(ex => {
                    log.Warn("Failed to produce graph", ex);
                    return Observable.Empty<IGraph>();
                })
                .ToProperty(this, x => x.ComparisonGraph);

            // Drives all drawing. After an error, OnNextGraphError supplies one final differential
            // and the sequence ends, so later graphs are no longer drawn by this subscription.
            graphs
                .ScanForNextGraph()
                .Select(DrawNextState)
                .Catch<GraphDifferential, Exception>(OnNextGraphError)
                .Subscribe();

            // Yields the first local commit of the graph's current branch, or null when there is
            // no current branch or it has no local commits. Replay(1).RefCount shares one
            // subscription and hands the latest value to new subscribers.
            FirstUnpublishedCommit = this.WhenAny(x => x.ComparisonGraph, x => x.Value)
                .WhereNotNull()
                .Select(graph => graph.CurrentBranch
                    .SelectMany(currentBranch => currentBranch.LocalCommits.FirstOrDefault().ToOptional())
                    .Or(null))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Replay(1)
                .RefCount();
        }

        [JavascriptIgnore]
        public IObservable<ICommitModel> FirstUnpublishedCommit { get; private set; }

        [JavascriptIgnore]
        public GraphSelection Selection
        {
            get { return selection; }
            private set { this.RaiseAndSetIfChanged(ref selection, value); }
        }

        [JavascriptIgnore]
        public IGraph ComparisonGraph { get { return comparisonGraph.Value; } }

        [JavascriptIgnore]
        public ReplaySubject<string> Callback { get; private set; }

        [JavascriptIgnore]
        public ReactiveCommand<Unit> SelectUncommittedChanges { get; private set; }

        [JavascriptIgnore]
        public ReactiveCommand<Unit> ShowSyncing { get; private set; }

        [JavascriptIgnore]
        public Rect BaseBranchRect
        {
            get { return baseBranchRect; }
            set { this.RaiseAndSetIfChanged(ref baseBranchRect, value); }
        }

        [JavascriptIgnore]
        public bool IsDevToolsWindowVisible
        {
            get { return isDevToolsWindowVisible; }
            set { this.RaiseAndSetIfChanged(ref isDevToolsWindowVisible, value); }
        }

        #region Methods called from Javascript

        /// <summary>
        /// Every path ends in one didGetCommitsBefore script, even when the branch is unknown or
        /// loading fails; the page then gets an empty list.
        /// </summary>
        public void GetCommitsBefore(string branchName, string sha)
        {
            Func<IEnumerable<ICommitModel>, IObservable<Unit>> addEarlierCommits = commits => {
                // Defer delays the script until subscription, so the eagerly built fallback passed
                // to Or below sends nothing unless it is chosen.
                return Observable.Defer(() => {
                    Callback.OnNext("InteractionDelegate.didGetCommitsBefore(" + ToJs(branchName) + ", " + ToJs(sha) + ", " + ToJs(commits) + ");");
                    return Observable.Empty<Unit>();
                }).SubscribeOn(RxApp.MainThreadScheduler);
            };

            ComparisonGraph.BranchWithName(branchName)
                .Select(branch => {
                    // A null sha with loaded commits re-sends the branch's full commit list.
                    if (sha == null && branch.Commits.Any()) {
                        log.Warn(CultureInfo.InvariantCulture, "Received a null sha from the graph with {0} commits", branch.Commits);
                        return addEarlierCommits(branch.Commits);
                    }
                    var commitsBeforeSha = branch.CommitsBeforeSha(sha);
                    if (commitsBeforeSha.Any())
                        return addEarlierCommits(commitsBeforeSha);
                    // Compares against the last loaded commit's sha, or against branch.NextSha
                    // when none are loaded. A match means the page reached the end of what is
                    // loaded, so more commits are fetched through getCommits.
                    var nextSha = branch.Commits.LastOrDefault().ToOptional().If(c => c.Sha.ToString(), () => branch.NextSha);
                    if (sha == nextSha) {
                        // A fetch error is logged and becomes an empty list. If a redraw happens
                        // first, TakeUntil drops the fetch and no script is sent for it.
                        return getCommits(ComparisonGraph, branch)
                            .SubscribeOn(RxApp.MainThreadScheduler)
                            .Catch<IEnumerable<ICommitModel>, Exception>(ex =>
                                HandleCallbackException(ex, "GetCommitsBefore")
                                .Select(_ => Enumerable.Empty<ICommitModel>()))
                            .TakeUntil(didRedraw)
                            .SelectMany(addEarlierCommits);
                    }
                    log.Warn(CultureInfo.InvariantCulture, "Unable to load commits from SHA: {0}", sha);
                    return addEarlierCommits(Enumerable.Empty<ICommitModel>());
                })
                .Or(addEarlierCommits(Enumerable.Empty<ICommitModel>()))
                .Subscribe();
        }

        public void SelectBranch(string branchName)
        {
            Observable.Defer(() => {
                // Assigned through the main scheduler so that change notification is raised there.
                Selection = ComparisonGraph.SelectionWithBranch(branchName);
                return Observable.Empty<Unit>();
            }).SubscribeOn(RxApp.MainThreadScheduler)
            .Subscribe();
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "branchName")]
        public void SelectCommit(string branchName, string sha)
        {
            Observable.Defer(() => {
                // A null sha stands for uncommitted changes; branchName is not used.
                Selection = sha != null
                    ? ComparisonGraph.SelectionWithCommit(sha)
                    : GraphSelection.UncommittedChanges();
                return Observable.Empty<Unit>();
            }).SubscribeOn(RxApp.MainThreadScheduler)
            .Subscribe();
        }

        [JavascriptIgnore]
        public void SelectInGraph(GraphSelection graphSelection)
        {
            Ensure.ArgumentNotNull(graphSelection, "graphSelection");

            Observable.Defer(() => {
                // Skips the script when the graph already has an equal selection. Selection is
                // assigned here only inside a unit test runner; otherwise this method only sends
                // the selectCommit script.
                if (Selection == null || !graphSelection.Equals(Selection)) {
                    // Takes the full sha of the selection's first commit, or null when it has no
                    // commits, which ToJs writes as the JavaScript null.
                    var sha = graphSelection.Commits.SelectMany(x => x.FirstOrDefault().ToOptional(c => c.Sha.FullSha)).Or(null);
                    Callback.OnNext(String.Format(CultureInfo.InvariantCulture, "Interaction.selectCommit(null, {0});", ToJs(sha)));

                    if (ModeDetector.InUnitTestRunner())
                        Selection = graphSelection;
                }

                return Observable.Return(Unit.Default);
            }).SubscribeOn(RxApp.MainThreadScheduler)
            .Subscribe();
        }

        [JavascriptIgnore]
        public void SelectCommitInGraph(string sha)
        {
            // Same null-sha rule as SelectCommit, but routed through SelectInGraph so the page is
            // told to select.
            SelectInGraph(sha != null
                ? ComparisonGraph.SelectionWithCommit(sha)
                : GraphSelection.UncommittedChanges());
        }

        public void SyncCallback(double left, double top, double width, double height)
        {
            // The page's coordinates become the Rect argument of the sync command.
            IObservable<Unit> execution = sync.ExecuteAsync(new Rect {
                X = left,
                Y = top,
                Width = width,
                Height = height
            }).SubscribeOn(RxApp.MainThreadScheduler);

            // A failure is logged and replaced by one Unit, so the page receives
            // didPerformAction('sync', true) whether the command succeeded or failed.
            execution
                .Catch<Unit, Exception>(ex => HandleCallbackException(ex, "SyncCallback"))
                .Subscribe(_ => Callback.OnNext("InteractionDelegate.didPerformAction('sync', true);"));
        }

        public void UpdateCallback(double left, double top, double width, double height)
        {
            IObservable<Unit> execution = update.ExecuteAsync(new Rect {
                X = left,
                Y = top,
                Width = width,
                Height = height
            }).SubscribeOn(RxApp.MainThreadScheduler);

            // Same pattern as SyncCallback, reporting 'update' to the page.
            execution
                .Catch<Unit, Exception>(ex => HandleCallbackException(ex, "UpdateCallback"))
                .Subscribe(_ => Callback.OnNext("InteractionDelegate.didPerformAction('update', true)"));
        }

        public void ViewBranchCallback(double left, double top, double width, double height)
        {
            // Errors from the injected viewBranch function are only logged; nothing is reported
            // back to the page.
            viewBranch(left, top, width, height)
                .SubscribeOn(RxApp.MainThreadScheduler)
                .Catch<Unit, Exception>(ex => HandleCallbackException(ex, "ViewBranchCallback"))
                .Subscribe();
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "data")]
        public void ShowPopoverCallback(string data, double left, double top, double width, double height)
        {
            // Stored before the command runs, so BaseBranchRect already holds the popover's
            // position when showBranchSwitcher executes.
            BaseBranchRect = new Rect(left, top, width, height);

            showBranchSwitcher.ExecuteAsync()
                .SubscribeOn(RxApp.MainThreadScheduler)
                .Catch<Unit, Exception>(ex => HandleCallbackException(ex, "ShowPopoverCallback"))
                .Subscribe();
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "branchName")]
        public void HoverCallback(string branchName, string sha, double left, double top)
        {
            // The command receives the sha paired with the hover point; branchName is not used.
            showCommitToolTip.ExecuteAsync(Tuple.Create(sha, new Point(left, top)))
                .SubscribeOn(RxApp.MainThreadScheduler)
                .Catch<Unit, Exception>(ex => HandleCallbackException(ex, "HoverCallback"))
                .Subscribe();
        }

        public void ClearHoverCallback ()
        {
            hideCommitToolTip.ExecuteAsync()
                .SubscribeOn(RxApp.MainThreadScheduler)
                .Catch<Unit, Exception>(ex => HandleCallbackException(ex, "ClearHoverCallback"))
                .Subscribe();
        }

        #endregion

        #region Private Methods

        [JavascriptIgnore]
        static string ToJs(object serializable)
        {
            // camelCase JSON with no indentation. A string becomes a quoted, escaped literal, e.g.
            // "main" becomes "\"main\"", so results can be spliced straight into script text.
            var settings = new JsonSerializerSettings {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };
            return JsonConvert.SerializeObject(serializable, Formatting.None, settings);
        }

        [JavascriptIgnore]
        void UpdateCommits(IGraph currentGraph, ICommitModel[][] commitsPerBranch, string command)
        {
            // Zip pairs branches with commit arrays by position and stops at the shorter list. For
            // branches [a, b] with arrays [[], [c]], only b gets a script, because empty arrays
            // are skipped.
            foreach (var diff in currentGraph.Branches.Zip(commitsPerBranch, (branch, commits) => new { branch, commits })) {
                if (diff.commits.Length > 0) {
                    var branchName = ToJs(diff.branch.Name);
                    Callback.OnNext("ComparisonGraph." + command + "(" + branchName + ", " + ToJs(diff.commits) + ");");
                }
            }
        }

        [JavascriptIgnore]
        IObservable<GraphDifferential> OnNextGraphError(Exception ex)
        {
            // Setting this flag raises a change notification so the dev tools window can be shown
            // for the failed page.
            IsDevToolsWindowVisible = true;
            log.Error("Error drawing next graph state", ex);
            return Observable.Return(GraphDifferential.Calculate());
        }

        [JavascriptIgnore]
        GraphDifferential DrawNextState(GraphDifferential differential)
        {
            // The differential's Redraw flag chooses between replacing the whole graph and
            // patching it.
            if (differential.Redraw)
                Redraw(differential);
            else
                IncrementalUpdate(differential);

            return differential;
        }

        [JavascriptIgnore]
        void IncrementalUpdate(GraphDifferential diff)
        {
            // Removals are sent before insertions, then the synced sha when one exists, then the
            // buttons; the page receives the scripts in that order.
            UpdateCommits(diff.After, diff.ToDelete, "removeCommits");
            UpdateCommits(diff.After, diff.ToInsert, "insertCommits");

            if (diff.SyncedSha != null)
                Callback.OnNext("ComparisonGraph.setSyncedSHA(" + ToJs(diff.SyncedSha.FullSha) + ");");

            Callback.OnNext("ComparisonGraph.updateButtons(" + ToJs(diff.After.Buttons) + ")");
        }

        [JavascriptIgnore]
        void Redraw(GraphDifferential diff)
        {
            // Executing didRedraw first cancels any pending GetCommitsBefore fetch, then the draw
            // script is sent. With two branches it reads ComparisonGraph.<Command>(branch1Json,
            // branch2Json, buttonsJson);.
            didRedraw.ExecuteAsync().Subscribe(_ => {
                if (diff.NextGraphIsValid) {
                    Callback.OnNext("ComparisonGraph." + diff.After.Command + "(" +
                    string.Join(", ", diff.After.Branches.Select(x => ToJs(x))) + ", " + ToJs(diff.After.Buttons) + ");");
                } else {
                    log.Error("Could not redraw graph as it is empty");
                }
            });
        }

        [JavascriptIgnore]
        static IObservable<Unit> HandleCallbackException(Exception ex, string callBackName)
        {
            // Returns a single Unit so the caller's chain carries on as if the callback had
            // produced a value.
            log.Error("Callback exception: '{0} - {1}'", callBackName, ex);
            return Observable.Return(Unit.Default);
        }

        static readonly Logger log = LogManager.GetCurrentClassLogger();
        #endregion
    }
}
