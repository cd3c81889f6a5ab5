/*
 * Runs git clone, pull, push and fetch as an external git process and turns their output into
 * observable streams of (percent, output line) pairs, while ahead/behind counts are read straight
 * from the repository through LibGit2Sharp. Sync, fetch and ahead/behind work goes to a keyed
 * operation queue under a key built from a fixed prefix and the repository's .git path, so these
 * calls for one repository all share one key; clone and the public pull methods start the process
 * directly. ExecuteCommandWithProgress maps git's phase messages onto a 0–100 scale for every
 * process-backed call. SyncBranch chains a pull, an optional push and a fallback from rebase to
 * merge.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using GitHub.Extensions;
using GitHub.IO;
using GitHub.Models;
using GitHub.Primitives;
using LibGit2Sharp;
using NLog;
using ReactiveUI;
using Caliburn.Micro;
using GitHub.PortableGit.Helpers;

namespace GitHub.Helpers
{
    [Export(typeof(IGitRemoteClient))]
    public class GitRemote : IGitRemoteClient, IEnableLogger
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Captures the first run of digits followed by a percent sign in a git progress line.
        /// </summary>
        static readonly Regex percentRegex = new Regex(@"(\d+)%");

        /// <summary>
        /// Prepended to the repository's .git path to form the queue key shared by sync, fetch and
        /// ahead/behind operations.
        /// </summary>
        const string remoteKeyPrefix = "remote:";
        readonly IKeyedOperationQueue queue;
        readonly IGitProcessExecutor gitShell;
        readonly IRepositoryFactory repositoryFactory;

        [ImportingConstructor]
        public GitRemote(IGitProcessExecutor gitShell, IKeyedOperationQueue queue, IRepositoryFactory repositoryFactory)
        {
            Ensure.ArgumentNotNull(gitShell, "gitShell");
            Ensure.ArgumentNotNull(queue, "queue");
            Ensure.ArgumentNotNull(repositoryFactory, "repositoryFactory");

            this.queue = queue;
            this.gitShell = gitShell;
            this.repositoryFactory = repositoryFactory;
        }

        /// <summary>
        /// The argument checks and the null-URL check run inside the lambda given to
        /// ObservableEx.Try rather than before it. The process runs in destinationDirectory, so
        /// with no localRepoName git names the new folder after the URL.
        /// </summary>
        public IObservable<Tuple<int, string>> CloneRepository(IRepositoryModel repository, string destinationDirectory, string localRepoName)
        {
            return ObservableEx.Try(() =>
            {
                Ensure.ArgumentNotNull(repository, "repository");
                Ensure.ArgumentNotNullOrEmptyString(destinationDirectory, "destinationDirectory");

                if (repository.CloneUrl == null)
                {
                    throw new InvalidOperationException(
                        String.Format(CultureInfo.InvariantCulture,
                            "The clone URL is null. Destination: '{0}', Local Name: '{1}", destinationDirectory, localRepoName));
                }

                var cmd = new CommandArguments();

                cmd.AddArg("clone");
                cmd.AddArg("--progress");
                cmd.AddArg("--recursive");
                // The separator ends the option list, so a URL that begins with a dash is not read
                // as an option.
                cmd.AddArg(" -- ");
                cmd.AddArg("\"{0}\"", repository.CloneUrl);

                if (!String.IsNullOrEmpty(localRepoName))
                {
                    cmd.AddArg("\"{0}\"", localRepoName);
                }

                log.Info("Cloning '{0}' to '{1}' in directory '{2}", repository.CloneUrl, localRepoName, destinationDirectory);

                // Uses the default first segment of 10, so the startup timer can report 0 to 9
                // before compression progress arrives.
                return ExecuteCommandWithProgress(cmd.ToString(), destinationDirectory);
            });
        }

        public IObservable<Tuple<int, string>> SyncBranch(IRepositoryModel repository, string branchName, bool mergeInsteadOfRebase)
        {
            // CoreUtility.Try returns a non-null observable when the check throws, and that
            // observable is returned in place of the sync.
            var errored = CoreUtility.Try<Tuple<int, string>>(() => Ensure.ArgumentNotNull(repository, "repository"));

            if (errored != null)
                return errored;

            // Deferred so that each subscription re-reads mergeInsteadOfRebase and re-checks for
            // local commits, including the resubscription in the rebase fallback below.
            IObservable<Tuple<int, string>> doSync = Observable.Defer(() => queue.EnqueueObservableOperation<Tuple<int, string>>(remoteKeyPrefix + repository.LocalDotGitPath,
                        () =>
                        {
                            bool hasLocalCommits;
                            using (var local = repositoryFactory.CreateRepository(repository.LocalDotGitPath))
                            {
                                // AheadBy is nullable; a null count is not greater than zero, so
                                // no push follows the pull.
                                hasLocalCommits = local.GetBranchSafe(branchName).TrackingDetails.AheadBy > 0;
                            }

                            var pullStep = mergeInsteadOfRebase
                                ? PullCurrentBranch(repository)
                                : PullAndRebaseCurrentBranch(repository);

                            // The push is deferred and concatenated, so it is created and started
                            // only after the pull stream completes; a failed pull never reaches
                            // the push.
                            if (hasLocalCommits)
                                return pullStep.Concat(Observable.Defer(() => PushCurrentBranch(repository, branchName)));

                            return pullStep;
                        }));

            if (mergeInsteadOfRebase)
                return doSync;

            // NB: This could happen for 2 reasons:
            // 1. There's a legitimate conflict
            // 2. We don't have a version of git-rebase that
            //    can handle a rebase while there are local
            //    changes
            return doSync.Catch<Tuple<int, string>, Exception>(ex =>
            {
                log.InfoException("Failed to do rebasing merge, falling back to normal merge", ex);

                // Assigning the captured parameter makes the deferred doSync pick
                // PullCurrentBranch when it is subscribed again below.
                mergeInsteadOfRebase = true;

                // Aborts the unfinished rebase or merge under the same queue key, then subscribes
                // doSync again. An error from that second, merge-based attempt is not caught here
                // and reaches the subscriber.
                return queue.EnqueueObservableOperation(remoteKeyPrefix + repository.LocalDotGitPath,
                        () => repository.CreateExclusiveConnection(conn => conn.AbortRebaseOrMerge()))
                    .SelectMany(_ => doSync);
            });
        }

        public IObservable<Tuple<int, int>> GetAheadByAndBehindByCounts(IRepositoryModel repo, string branchName, bool doFetch)
        {
            var errored = CoreUtility.Try<Tuple<int, int>>(() =>
            {
                Ensure.ArgumentNotNull(repo, "repo");
                Ensure.ArgumentNotNullOrEmptyString(branchName, "branchName");
            });

            if (errored != null)
                return errored;

            if (doFetch)
            {
                var cmd = new CommandArguments();
                cmd.AddArg("fetch");
                log.Info(CultureInfo.InvariantCulture, "Fetching '{0}'", repo.OwnerWithSlash + repo.Name);

                var fetchResult = queue.EnqueueObservableOperation(
                        remoteKeyPrefix + repo.LocalDotGitPath,
                        () => ExecuteCommandWithProgress(cmd.ToString(), repo.LocalWorkingDirectory));

                var getCounts = GetAheadBehind(repo, branchName);
                // TakeLast(1) waits for the fetch stream to complete before switching to the
                // counts, so the counts are read after the remote refs are updated; a fetch error
                // ends the stream without any counts.
                return fetchResult.TakeLast(1).SelectMany(x => getCounts);
            }

            return GetAheadBehind(repo, branchName);
        }

        IObservable<Tuple<int, int>> GetAheadBehind(IRepositoryModel repo, string branchName)
        {
            // Opens the repository inside the queued operation, so the read shares the key used by
            // fetch and sync for this repository.
            return queue.EnqueueOperation(remoteKeyPrefix + repo.LocalDotGitPath,
                    () =>
                    {
                        log.Info(CultureInfo.InvariantCulture, "Detecting ahead/behind info for branch: {0}.", branchName);

                        try
                        {
                            using(var repository = repositoryFactory.CreateRepository(repo.LocalDotGitPath))
                            {
                                var branch = repository.GetBranchSafe(branchName);
                                if (branch.Tip != null && branch.HasRemote())
                                {
                                    // Null tracking counts become 0; a branch with no tip commit
                                    // or no remote reports (0, 0).
                                    return new Tuple<int, int>(branch.TrackingDetails.AheadBy ?? 0, branch.TrackingDetails.BehindBy ?? 0);
                                }
                                else
                                {
                                    return new Tuple<int, int>(0, 0);
                                }
                            }
                        }
                        catch (LibGit2SharpException e)
                        {
                            // Only LibGit2Sharp failures are turned into (0, 0); any other
                            // exception propagates to the subscriber.
                            log.ErrorException("Exception while trying to get ahead/behind counts", e);
                            return new Tuple<int, int>(0, 0);
                        }
                    });
        }

        IObservable<Tuple<int, string>> PushCurrentBranch(IRepositoryModel repo, string branchName)
        {
            var cmd = new CommandArguments();
            // Double quotes in the branch name are backslash-escaped so it stays one quoted
            // argument; a null name becomes an empty quoted string.
            cmd.AddArg("push origin \"{0}\"", (branchName ?? String.Empty).Replace("\"", "\\\""));
            // Every value the process stream yields becomes (100, empty text), so a push reports
            // no intermediate progress.
            return gitShell.Execute(cmd.ToString(), repo.LocalWorkingDirectory, true)
                .TryReparseProcessException()
                .Select(_ => new Tuple<int, string>(100, String.Empty));
        }

        /// <summary>
        /// Example: "Receiving objects:  45% (9/20)" gives 45. A line with no percentage gives -1,
        /// which ExecuteCommandWithProgress divides by 3 to 0.
        /// </summary>
        public static int PercentageFromGitCloneProgress(string progressText)
        {
            var matches = percentRegex.Match(progressText);
            if (matches.Success)
            {
                return matches.Groups[1].Value.ToInt32();
            }

            return -1;
        }

        public IObservable<Tuple<int, string>> PullCurrentBranch(IRepositoryModel repository)
        {
            var errored = CoreUtility.Try<Tuple<int, string>>(() => Ensure.ArgumentNotNull(repository, "repository"));

            if (errored != null)
                return errored;

            var cmd = new CommandArguments();

            cmd.AddArg("pull");
            cmd.AddArg("--progress");
            cmd.AddArg("--prune");

            log.Info(CultureInfo.InvariantCulture, "Pulling (regular merge) '{0}'", repository.OwnerWithSlash + repository.Name);
            // A first segment of 40 leaves 20 points per phase: compression from 40, receiving
            // from 60, resolving from 80.
            return ExecuteCommandWithProgress(cmd.ToString(), repository.LocalWorkingDirectory,  firstSegment: 40);
        }

        public IObservable<Tuple<int, string>> PullAndRebaseCurrentBranch(IRepositoryModel repository)
        {
            var errored = CoreUtility.Try<Tuple<int, string>>(() => Ensure.ArgumentNotNull(repository, "repository"));

            if (errored != null)
                return errored;

            var cmd = new CommandArguments();

            cmd.AddArg("pull");
            cmd.AddArg("--progress");
            cmd.AddArg("--rebase");
            cmd.AddArg("--prune");

            log.Info(CultureInfo.InvariantCulture, "Pulling (with rebase) '{0}'", repository.OwnerWithSlash + repository.Name);
            // Identical to PullCurrentBranch apart from the --rebase flag.
            return ExecuteCommandWithProgress(cmd.ToString(), repository.LocalWorkingDirectory,  firstSegment: 40);
        }

        IObservable<Tuple<int, string>> ExecuteCommandWithProgress(string command, string workingDir = null, int firstSegment = 10)
        {
            // Splits what remains after firstSegment into three phases. With the default 10:
            // normalSegment 30, secondSegment 40, thirdSegment 70.
            var normalSegment = (100 - firstSegment) / 3;
            var secondSegment = firstSegment + normalSegment;
            var thirdSegment = firstSegment + normalSegment * 2;

            // current is shared by every output line of this call, so a line that matches no phase
            // repeats the last percentage.
            var current = 0;
            var execute = gitShell.Execute(command, workingDir, true);
            var output = execute.CombinedOutput
                .SelectMany(x =>
                {
                    if (x.StartsWith("remote: Compressing objects:", StringComparison.Ordinal))
                        current = Math.Max(firstSegment, firstSegment + PercentageFromGitCloneProgress(x) / 3);

                    if (x.StartsWith("Receiving objects:", StringComparison.Ordinal))
                        current = Math.Max(secondSegment, secondSegment + PercentageFromGitCloneProgress(x) / 3);

                    // Each phase adds its percentage divided by 3 to its segment start. Example
                    // with the default 10: "Receiving objects:  50%" gives 40 + 16 = 56, and a
                    // phase line without a percentage holds at its segment start.
                    if (x.StartsWith("Resolving deltas:", StringComparison.Ordinal))
                        current = Math.Max(thirdSegment, thirdSegment + PercentageFromGitCloneProgress(x) / 3);

                    // Capped because the resolving phase can add up to 33 past thirdSegment, e.g.
                    // 70 + 33 = 103 becomes 100.
                    return Observable.Return(new Tuple<int, string>(Math.Min(100, current), x));
                });

            // Every value from the process stream itself is reported as 100% with no text.
            var ex = execute.TryReparseProcessException().Select(_ => new Tuple<int, string>(100, String.Empty));
            var es = Observable.Merge(output, ex);

            // if this process fails early on, we never get any es values, so we
            // can have a timer produce a 0% status every 300ms until the process
            // advances
            var timer = Observable.Timer(DateTimeOffset.MinValue, TimeSpan.FromMilliseconds(300), RxApp.TaskpoolScheduler)
                        .Where(x => x < firstSegment)
                        .Select(x => new Tuple<int, string>((int) x, String.Empty));

            // The timer fires at once and every 300 ms, emitting its tick count as the percentage
            // while the count is below firstSegment. It runs until es yields a positive
            // percentage; only then does Concat subscribe to es for the output.
            return timer.TakeUntil(es.Where(x => x.Item1 > 0)).Concat(es);
        }
    }
}
