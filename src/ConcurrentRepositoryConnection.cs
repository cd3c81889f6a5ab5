/*
 * Answers questions about one repository and runs git commands in its working directory. Each
 * operation is a deferred observable that reads the LibGit2Sharp repository, or starts git, only
 * when subscribed. Queries use the repository object directly. Commands go through ExecuteGit or
 * GitShell, and their failures pass through TryReparseProcessException. FetchAndFastForward and
 * PushBranchToRemote set the HeadUpdated and WorkingDirectoryUpdated flags once they complete, for
 * callers to read afterwards. Nothing in this class sets the flags back to false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using System.Text.RegularExpressions;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.Models;
using GitHub.Primitives;
using LibGit2Sharp;
using NLog;
using File = System.IO.File;
using IFile = GitHub.IO.IFile;

namespace GitHub
{
    /// <summary>
    /// A connection that reads a repository (and changes only what git keeps apart from the
    /// working directory, such as branches and remotes): through LibGit2Sharp's Repository, and
    /// through git itself for what needs the command line. Several may be open at once on one
    /// repository; <see cref="ExclusiveRepositoryConnection"/> adds the writes.
    /// </summary>
    public class ConcurrentRepositoryConnection : IConcurrentRepositoryConnection
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Captures the target of a checkout from a reflog message: "checkout: moving from master
        /// to feature" gives feature. The greedy first .+ backtracks to the last " to ", so "moving
        /// from a to b to c" gives c.
        /// </summary>
        static readonly Regex checkoutRegex = new Regex(@"^checkout: moving from .+ to (.+)$", RegexOptions.CultureInvariant);

        public ConcurrentRepositoryConnection(
            IRepository libgitRepository,
            IGitProcessExecutor shell,
            IGitLfsSmudgeTail smudgeTail,
            IOperatingSystem os)
        {
            Ensure.ArgumentNotNull(libgitRepository, nameof(libgitRepository));
            Ensure.ArgumentNotNull(shell, nameof(shell));
            Ensure.ArgumentNotNull(smudgeTail, nameof(smudgeTail));
            Ensure.ArgumentNotNull(os, nameof(os));

            Repository = libgitRepository;
            GitShell = shell;
            SmudgeTail = smudgeTail;
            OperatingSystem = os;
        }

        protected IRepository Repository { get; private set; }
        protected IGitProcessExecutor GitShell { get; private set; }
        protected IGitLfsSmudgeTail SmudgeTail { get; private set; }
        protected IOperatingSystem OperatingSystem { get; private set; }

        /// <summary>
        /// Set to true once a fast-forward or push completes; this class never sets them back to
        /// false.
        /// </summary>
        public bool HeadUpdated { get; protected set; }
        public bool WorkingDirectoryUpdated { get; protected set; }

        public IObservable<string> GitDirectory
        {
            // Deferred so the path is read at subscription, not when the property is read.
            get { return Observable.Defer(() => Observable.Return(Repository.Info.Path)); }
        }

        public IObservable<string> WorkingDirectory
        {
            get { return Observable.Defer(() => Observable.Return(Repository.Info.WorkingDirectory)); }
        }

        /// <summary>
        /// The commits of HEAD that its tracked branch lacks, newest first; for a branch that
        /// tracks nothing, those that no remote branch has.
        /// </summary>
        public IObservable<IReadOnlyList<ICommitModel>> GetLocalCommitsOnCurrentBranch(IRepositoryModel repository)
        {
            return Observable.Defer(() =>
            {
                var head = Repository.Head;
                // An unborn branch has no commits, so the answer is an empty list instead of a
                // query with no start.
                if (head.Tip == null)
                {
                    return Observable.Return<IReadOnlyList<ICommitModel>>(new ICommitModel[0]);
                }

                var tracked = head.TrackedBranch;
                // With a live tracked branch, only its commits are excluded. Otherwise every ref
                // under refs/remotes is excluded, so a commit on any remote branch does not count
                // as local. The cast to object lets either choice fill one variable, because the
                // filter accepts both.
                var published = tracked != null && tracked.Tip != null
                    ? (object)tracked
                    : Repository.Refs.FromGlob("refs/remotes/*").ToList();
                // No limit on the count, and each commit is marked as unpublished.
                return Observable.Return<IReadOnlyList<ICommitModel>>(QueryCommits(head, published, int.MaxValue, false));
            });
        }

        public IObservable<IReadOnlyList<CommittedFile>> GetCommittedFiles(ICommitModel commit, IRepositoryModel repository)
        {
            Ensure.ArgumentNotNull(commit, nameof(commit));

            // The diff-tree statuses become CommittedFile values and are gathered into one list,
            // emitted once the process has finished.
            return ChangedFiles(commit.Sha)
                .GetCommittedFileFromStatus(repository, commit)
                .ToList()
                .Select(files => (IReadOnlyList<CommittedFile>)files.ToList());
        }

        public IObservable<int> GetFileCount(Sha sha)
        {
            // Counts the statuses diff-tree reports; a commit touching three files gives 3.
            return ChangedFiles(sha).Count();
        }

        public IObservable<bool> HasLocalCommitsOnBranch(IBranchModel branch)
        {
            Ensure.ArgumentNotNull(branch, nameof(branch));

            return Observable.Defer(() =>
            {
                // Tried by canonical name first, then by short name, so both refs/heads/topic and
                // topic find the branch.
                var local = Repository.Branches[branch.CanonicalName] ?? Repository.Branches[branch.Name];
                if (local == null)
                {
                    return Observable.Return(false);
                }

                // An unpublished branch has nothing on the remote, so each of its commits is local.
                if (local.TrackedBranch == null || local.TrackedBranch.Tip == null)
                {
                    // A branch with no tip counts as having no local commits.
                    return Observable.Return(local.Tip != null);
                }
                // With a live upstream, local means ahead of it; a missing ahead count counts as
                // 0.
                return Observable.Return(local.TrackingDetails.AheadBy.GetValueOrDefault() > 0);
            });
        }

        /// <summary>
        /// The canonical name of the remote branch that the branch tracks (a remote branch is its
        /// own), or null.
        /// </summary>
        public IObservable<string> GetRemoteCanonicalName(string canonicalName)
        {
            return Observable.Defer(() =>
            {
                var branch = Repository.Branches[canonicalName];
                if (branch == null)
                {
                    log.Warn(CultureInfo.InvariantCulture, "Failed to find branch '{0}' in '{1}'", canonicalName, Repository.Info.Path);
                    return Observable.Return<string>(null);
                }
                // A remote branch answers with its own canonical name instead of an upstream.
                if (branch.IsRemote)
                {
                    return Observable.Return(branch.CanonicalName);
                }
                return Observable.Return(branch.TrackedBranch == null ? null : branch.TrackedBranch.CanonicalName);
            });
        }

        public IObservable<Unit> Fetch()
        {
            return Fetch(false);
        }

        public IObservable<Unit> Fetch(bool prune, params string[] refspecs)
        {
            // Arguments follow git's order: fetch, the optional --prune, the remote, then each
            // refspec.
            var args = new CommandArguments();
            args.AddArg("fetch");
            if (prune)
            {
                args.AddArg("--prune");
            }
            args.AddArg("origin");
            // A null refspec array is treated as none.
            foreach (var refspec in refspecs ?? new string[0])
            {
                args.AddArg(refspec);
            }
            return ExecuteGit(args);
        }

        /// <summary>
        /// Fetches the remote and yields the number of its branches and tags that changed.
        /// </summary>
        public IObservable<int> Fetch(string remote)
        {
            Ensure.ArgumentNotNullOrEmptyString(remote, nameof(remote));

            var args = new CommandArguments();
            args.AddArg("fetch");
            args.AddArg(remote);
            return Observable.Defer(() =>
            {
                var process = GitShell.Execute(args.ToString(), Repository.Info.WorkingDirectory, true);
                // TakeLast(1) waits for the process to end. Then the lines of its combined output
                // that contain " -> " are counted, the form git uses for each updated branch or
                // tag. A fetch that changed nothing yields 0.
                return process.TryReparseProcessException()
                    .TakeLast(1)
                    .SelectMany(_ => process.CombinedOutput.Where(line => line.Contains(" -> ")).Count());
            });
        }

        /// <summary>
        /// Fetches origin (and the upstream remote of a fork), then moves the current branch up to
        /// its tracked branch when it has no commits of its own.
        /// </summary>
        public IObservable<Unit> FetchAndFastForward(string upstreamRemoteName)
        {
            // origin is always fetched with prune. A different upstream remote is chained after it
            // with ContinueAfter, and its change count is turned into a Unit result by
            // AsCompletion so it fits the chain.
            var fetch = Fetch(true);
            if (!string.IsNullOrEmpty(upstreamRemoteName) && upstreamRemoteName != "origin")
            {
                fetch = fetch.ContinueAfter(() => Fetch(upstreamRemoteName).AsCompletion());
            }

            return fetch.ContinueAfter(() =>
            {
                var head = Repository.Head;
                // There is nothing to move on a detached HEAD or on a branch without a live
                // upstream.
                if (Repository.Info.IsHeadDetached || head.TrackedBranch == null || head.TrackedBranch.Tip == null)
                {
                    return Observable.Return(Unit.Default);
                }

                var details = head.TrackingDetails;
                // A fast-forward happens only when the branch is behind and not ahead: behind 3
                // and ahead 0 merges, while behind 0, or ahead 1, returns at once.
                if (details.BehindBy.GetValueOrDefault() == 0 || details.AheadBy.GetValueOrDefault() > 0)
                {
                    return Observable.Return(Unit.Default);
                }

                var args = new CommandArguments();
                args.AddArg("merge");
                args.AddArg("--ff-only");
                // merge receives the tracked branch's friendly name, such as origin/master, and
                // --ff-only makes git refuse anything but a fast-forward.
                args.AddArg(head.TrackedBranch.FriendlyName);
                return ExecuteGit(args)
                    .Do(_ => { }, () => { HeadUpdated = true; WorkingDirectoryUpdated = true; });
            });
        }

        public IObservable<Unit> DeleteBranchFromRemote(string remoteBranchName)
        {
            Ensure.ArgumentNotNullOrEmptyString(remoteBranchName, nameof(remoteBranchName));

            return DeleteBranchFromRemote("origin", remoteBranchName);
        }

        public IObservable<Unit> DeleteBranchFromRemote(ITrackingBranch trackingBranch)
        {
            Ensure.ArgumentNotNull(trackingBranch, nameof(trackingBranch));

            // Uses the tracking branch's own remote and short name instead of origin.
            return DeleteBranchFromRemote(trackingBranch.RemoteName, trackingBranch.ShortName);
        }

        IObservable<Unit> DeleteBranchFromRemote(string remoteName, string branchName)
        {
            var args = new CommandArguments();
            args.AddArg("push");
            args.AddArg(remoteName);
            args.AddArg("--delete");
            args.AddArg(branchName);
            // When git's error output contains "remote ref does not exist" (in any case), the
            // error becomes RemoteBranchDoesNotExistException with the same message, so callers
            // can tell an already deleted branch apart. Any other process error passes unchanged.
            return ExecuteGit(args)
                .Catch<Unit, ProcessException>(ex => Observable.Throw<Unit>(
                    ex.Output != null && ex.Output.IndexOf("remote ref does not exist", StringComparison.OrdinalIgnoreCase) >= 0
                        ? new RemoteBranchDoesNotExistException(ex.Message)
                        : (Exception)ex));
        }

        public IObservable<Unit> PruneRemote(string remoteName)
        {
            Ensure.ArgumentNotNullOrEmptyString(remoteName, nameof(remoteName));

            var args = new CommandArguments();
            args.AddArg("remote");
            args.AddArg("prune");
            args.AddArg(remoteName);
            return ExecuteGit(args);
        }

        public IObservable<string> GetRemoteOriginUrl()
        {
            return Observable.Defer(() => Observable.Return(Repository.GetRemoteOriginUrl()));
        }

        public IObservable<IDictionary<string, UriString>> GetRemotesSafe()
        {
            return Observable.Defer(() => Observable.Return(Repository.GetRemotesSafe()));
        }

        /// <summary>
        /// The local branches.
        /// </summary>
        public IObservable<IReadOnlyList<Branch>> GetBranches()
        {
            return Observable.Defer(() => Observable.Return<IReadOnlyList<Branch>>(
                Repository.Branches.Where(b => !b.IsRemote).ToList()));
        }

        public IObservable<RepositorySettings> ReadRepositorySettings()
        {
            return Observable.Defer(() =>
            {
                var workingDirectory = Repository.Info.WorkingDirectory;
                // Each dot file is read directly from the working directory's top level; a missing
                // one gives null.
                var settings = new RepositorySettings
                {
                    OriginUri = Repository.GetRemoteOriginUrl(),
                    GitIgnore = ReadDotFile(workingDirectory, ".gitignore"),
                    GitAttributes = ReadDotFile(workingDirectory, ".gitattributes"),
                    RepoEndingInfo = CoreUtility.GetRepositoryInformation(workingDirectory, false, true)
                };
                return Observable.Return(settings);
            });
        }

        /// <summary>
        /// The branch of that name (a local one, or a remote one named with its remote, such as
        /// origin/master); when there is none, the remote's branch of that name. A branch that is
        /// not there is a BranchDoesNotExistException.
        /// </summary>
        public IObservable<IBranchModel> GetBranch(string remoteName, string branchName, string defaultBranch = null)
        {
            Ensure.ArgumentNotNullOrEmptyString(branchName, nameof(branchName));

            return Observable.Defer(() =>
            {
                // The name is tried as given first. Only when that finds nothing and a remote is
                // named is remoteName/branchName tried: remote origin with name topic looks up
                // origin/topic.
                var branch = Repository.GetBranchSafe(branchName);
                if (branch == null && !string.IsNullOrEmpty(remoteName))
                {
                    branch = Repository.Branches[remoteName + "/" + branchName];
                }
                if (branch == null)
                {
                    // Thrown inside Defer, so it reaches the subscriber as an error instead of
                    // escaping to the caller.
                    throw new BranchDoesNotExistException(string.Format(CultureInfo.InvariantCulture, "Branch '{0}' does not exist in repository", branchName));
                }
                // The branch is the default only when its name equals defaultBranch exactly
                // (ordinal); a null defaultBranch matches nothing.
                return Observable.Return<IBranchModel>(new BranchModel(branch, remoteName, string.Equals(branchName, defaultBranch, StringComparison.Ordinal)));
            });
        }

        /// <summary>
        /// A new local branch at the tip of basedOnBranch (at HEAD when that is null).
        /// </summary>
        public IObservable<Branch> CreateBranch(string name, string basedOnBranch)
        {
            Ensure.ArgumentNotNullOrEmptyString(name, nameof(name));

            return Observable.Defer(() =>
            {
                // An empty base counts as none, and the new branch starts at HEAD's canonical
                // name.
                var committish = string.IsNullOrEmpty(basedOnBranch) ? Repository.Head.CanonicalName : basedOnBranch;
                log.Info(CultureInfo.InvariantCulture, "Creating branch '{0}' from '{1}' in '{2}'", name, committish, Repository.Info.WorkingDirectory);
                return Observable.Return(Repository.Branches.Add(name, committish));
            });
        }

        /// <summary>
        /// The file as the commit (a sha, or a name such as HEAD) holds it; a file larger than
        /// maximumSize is a FileTooLargeException.
        /// </summary>
        public IObservable<Stream> LoadContentForFile(string sha, string fileRelativePath, int maximumSize)
        {
            Ensure.ArgumentNotNullOrEmptyString(sha, nameof(sha));
            Ensure.ArgumentNotNullOrEmptyString(fileRelativePath, nameof(fileRelativePath));

            return Observable.Defer(() =>
            {
                var commit = Repository.Lookup<Commit>(sha);
                // Tree paths use '/', so backslashes are turned first: a\b.txt looks up a/b.txt. A
                // missing commit, a missing path, or a path that names a folder all end as
                // FileNotFoundException.
                var entry = commit == null ? null : commit[fileRelativePath.Replace('\\', '/')];
                var blob = entry == null ? null : entry.Target as Blob;
                if (blob == null)
                {
                    return Observable.Throw<Stream>(new FileNotFoundException(string.Format(CultureInfo.InvariantCulture, "'{0}' is not in {1}", fileRelativePath, sha), fileRelativePath));
                }
                // Size is checked before reading: a blob of 2,000,000 bytes against a limit of
                // 1,000,000 fails without being loaded, while a blob exactly at the limit passes.
                if (blob.Size > maximumSize)
                {
                    return Observable.Throw<Stream>(new FileTooLargeException(blob.Size, maximumSize));
                }

                // The whole blob is copied into memory and rewound to the start, so the caller
                // gets a stream that is no longer tied to the repository's content stream.
                var content = new MemoryStream();
                using (var stream = blob.GetContentStream())
                {
                    stream.CopyTo(content);
                }
                content.Position = 0;
                return Observable.Return<Stream>(content);
            });
        }

        /// <summary>
        /// Deletes the local branch, merged or not (callers ask first).
        /// </summary>
        public IObservable<Unit> DeleteBranch(string branchName)
        {
            Ensure.ArgumentNotNullOrEmptyString(branchName, nameof(branchName));

            return Observable.Defer(() =>
            {
                log.Info(CultureInfo.InvariantCulture, "Deleting branch '{0}' in '{1}'", branchName, Repository.Info.WorkingDirectory);
                Repository.Branches.Remove(branchName);
                return Observable.Return(Unit.Default);
            });
        }

        public IObservable<Head> GetHead()
        {
            return Observable.Defer(() => Observable.Return(new Head(Repository.GetHeadSafe(), Repository.Info.IsHeadDetached)));
        }

        public IObservable<IHeadModel> GetHeadModel(IRepositoryModel repository)
        {
            Ensure.ArgumentNotNull(repository, nameof(repository));

            return Observable.Defer(() =>
            {
                var head = Repository.GetHeadSafe();
                // An unborn HEAD has no tip, so its sha is null.
                var tipSha = head.Tip == null ? null : new Sha(head.Tip.Sha);
                // A detached HEAD is described by a DetachedHeadBranchModel built from the tip's
                // sha, with the detached flag set.
                if (Repository.Info.IsHeadDetached)
                {
                    return Observable.Return<IHeadModel>(new HeadModel(tipSha, new DetachedHeadBranchModel(tipSha), true));
                }

                // The branch counts as the default when its friendly name equals the repository's
                // default branch exactly.
                var branch = new BranchModel(head, repository.UpstreamRemoteName,
                    string.Equals(head.FriendlyName, repository.DefaultBranch, StringComparison.Ordinal));
                return Observable.Return<IHeadModel>(new HeadModel(tipSha, branch, false));
            });
        }

        /// <summary>
        /// The local branches checked out most recently (from HEAD's reflog), newest first.
        /// </summary>
        public IObservable<string> GetRecentBranchNames()
        {
            return Observable.Defer(() =>
            {
                // The reflog is read newest first, and Distinct keeps each name at its newest
                // place. Names that no longer exist as local branches are dropped, including
                // remote branches and bare shas from detached checkouts.
                var names = Repository.Refs.Log("HEAD")
                    .Select(entry => checkoutRegex.Match(entry.Message ?? ""))
                    .Where(match => match.Success)
                    .Select(match => match.Groups[1].Value)
                    .Distinct(StringComparer.Ordinal)
                    .Where(name => Repository.Branches[name] != null && !Repository.Branches[name].IsRemote)
                    .ToList();
                return names.ToObservable();
            });
        }

        /// <summary>
        /// The messages of the commits on compareBranch that baseBranch lacks, newest first.
        /// </summary>
        public IObservable<IReadOnlyList<CommitMessage>> GetMessagesForUniqueCommits(string baseBranch, string compareBranch, int maxCommits)
        {
            return Observable.Defer(() =>
            {
                var compare = Repository.Branches[compareBranch];
                var baseTip = Repository.Branches[baseBranch];
                // A missing or empty compareBranch gives no messages. A missing or unborn
                // baseBranch excludes nothing, so every commit of compareBranch counts, up to
                // maxCommits.
                if (compare == null || compare.Tip == null)
                {
                    return Observable.Return<IReadOnlyList<CommitMessage>>(new CommitMessage[0]);
                }

                var messages = Repository.Commits.QueryBy(new LibGit2Sharp.CommitFilter
                    {
                        IncludeReachableFrom = compare,
                        ExcludeReachableFrom = baseTip == null || baseTip.Tip == null ? null : baseTip,
                        SortBy = CommitSortStrategies.Topological | CommitSortStrategies.Time
                    })
                    .Take(maxCommits)
                    .Select(c => new CommitMessage(c.Message))
                    .ToList();
                return Observable.Return<IReadOnlyList<CommitMessage>>(messages);
            });
        }

        /// <summary>
        /// The best common ancestor of the two commits, or null when they share none.
        /// </summary>
        public IObservable<ICommitModel> FindMergeBase(Sha a, Sha b)
        {
            return Observable.Defer(() =>
            {
                var first = Repository.Lookup<Commit>(a);
                var second = Repository.Lookup<Commit>(b);
                // An unknown sha on either side gives null, the same as a pair with no shared
                // history.
                var mergeBase = first == null || second == null ? null : Repository.ObjectDatabase.FindMergeBase(first, second);
                return Observable.Return<ICommitModel>(mergeBase == null ? null : new CommitModel(mergeBase));
            });
        }

        /// <summary>
        /// The commits reachable from the filter's Include (or the refs matching IncludeGlob) and
        /// not from its Hide (or HideGlob), newest first, at most maxCommits of them.
        /// </summary>
        public IObservable<IReadOnlyList<ICommitModel>> FilterCommits(GitHub.Helpers.CommitFilter filter, int maxCommits)
        {
            Ensure.ArgumentNotNull(filter, nameof(filter));

            return Observable.Defer(() =>
            {
                // On an unborn HEAD with nothing to include there is no starting point, so the
                // result is empty; an explicit Include or IncludeGlob is still queried.
                if (Repository.Info.IsHeadUnborn && filter.Include == null && filter.IncludeGlob == null)
                {
                    return Observable.Return<IReadOnlyList<ICommitModel>>(new ICommitModel[0]);
                }

                // IncludeGlob takes precedence over Include, and with neither, HEAD is the start.
                // Committish turns a Sha into its full text so LibGit2Sharp can resolve it; other
                // values pass unchanged.
                var include = filter.IncludeGlob == null ? Committish(filter.Include) ?? Repository.Head : Repository.Refs.FromGlob(filter.IncludeGlob).ToList();
                // A null Hide with no HideGlob excludes nothing.
                var hide = filter.HideGlob == null ? Committish(filter.Hide) : Repository.Refs.FromGlob(filter.HideGlob).ToList();
                // Unlike the local-commit query, these commits are marked as published.
                return Observable.Return<IReadOnlyList<ICommitModel>>(QueryCommits(include, hide, maxCommits, true));
            });
        }

        /// <summary>
        /// One status per changed file of the working directory (git status --porcelain's codes).
        /// </summary>
        public IObservable<GitHub.Helpers.Status> GitStatus()
        {
            return Observable.Defer(() =>
            {
                // Untracked files are listed one by one inside new folders, renames are detected
                // only between HEAD and the index, and ignored files are left out.
                var options = new StatusOptions
                {
                    IncludeUntracked = true,
                    RecurseUntrackedDirs = true,
                    IncludeIgnored = false,
                    DetectRenamesInIndex = true,
                    DetectRenamesInWorkDir = false
                };
                var statuses = Repository.RetrieveStatus(options)
                    .Where(entry => entry.State != FileStatus.Unaltered && !entry.State.HasFlag(FileStatus.Ignored))
                    .Select(ToStatus)
                    .ToList();
                return statuses.ToObservable();
            });
        }

        /// <summary>
        /// True when compareBranch merges into baseBranch without conflicts.
        /// </summary>
        public IObservable<bool> MergeStatus(string baseBranch, string compareBranch)
        {
            return Observable.Defer(() =>
            {
                var into = Repository.Branches[baseBranch];
                var from = Repository.Branches[compareBranch];
                // A missing branch or an unborn tip answers false instead of failing.
                if (into == null || from == null || into.Tip == null || from.Tip == null)
                {
                    return Observable.Return(false);
                }
                // Computed from the two tips in the object database alone; the index and the
                // working tree are not touched.
                return Observable.Return(Repository.ObjectDatabase.CanMergeWithoutConflict(into.Tip, from.Tip));
            });
        }

        /// <summary>
        /// The unified diff of one file: with a sha, what that commit changed in it; without, how
        /// the working directory differs from HEAD (a new file shows each line as added).
        /// </summary>
        public IObservable<IReadOnlyList<string>> GenerateDiffForFile(string sha, string relativePath)
        {
            Ensure.ArgumentNotNullOrEmptyString(relativePath, nameof(relativePath));

            return Observable.Defer(() =>
            {
                var args = new CommandArguments();
                args.AddArg("--no-pager");
                if (sha == null)
                {
                    var status = Repository.RetrieveStatus(relativePath);
                    // A file that is untracked, or staged in a repository with no commits yet, has
                    // no version in HEAD to diff against, so its diff is built by DiffForNewFile
                    // instead of by git.
                    if (status.HasFlag(FileStatus.NewInWorkdir) || (Repository.Info.IsHeadUnborn && status.HasFlag(FileStatus.NewInIndex)))
                    {
                        return Observable.Return(DiffForNewFile(relativePath));
                    }
                    args.AddArg("diff");
                    args.AddArg("HEAD");
                }
                else
                {
                    var commit = Repository.Lookup<Commit>(sha);
                    if (commit != null && !commit.Parents.Any())
                    {
                        // A root commit has no parent to compare with: show its patch alone.
                        args.AddArg("show");
                        args.AddArg("--format=format:");
                        args.AddArg(sha);
                    }
                    else
                    {
                        args.AddArg("diff");
                        // sha^..sha compares the commit with its first parent.
                        args.AddArg("{0}^..{0}", sha);
                    }
                }
                args.AddArg("--no-ext-diff");
                args.AddArg("--no-color");
                // The path follows -- and is quoted, so git reads it as a path even when it starts
                // with a dash or contains spaces.
                args.AddArg("-- \"{0}\"", relativePath);

                // TakeLast(1) waits for the process to end; then its output lines are gathered
                // into one list.
                var process = GitShell.Execute(args.ToString(), Repository.Info.WorkingDirectory, false);
                return process.TryReparseProcessException()
                    .TakeLast(1)
                    .SelectMany(_ => process.Output.ToList())
                    .Select(lines => (IReadOnlyList<string>)lines.ToList());
            });
        }

        /// <summary>
        /// Pushes the branch to the remote it tracks (origin when it tracks nothing) and makes it
        /// track the pushed branch.
        /// </summary>
        public IObservable<ProgressResult> PushBranchToRemote(string branchName)
        {
            Ensure.ArgumentNotNullOrEmptyString(branchName, nameof(branchName));

            return Observable.Defer(() =>
            {
                var branch = Repository.Branches[branchName];
                // A branch unknown to the repository, or one with no remote, is pushed to origin.
                var remoteName = branch != null && !string.IsNullOrEmpty(branch.RemoteName) ? branch.RemoteName : "origin";

                var args = new CommandArguments();
                args.AddArg("push");
                args.AddArg("--progress");
                args.AddArg("--set-upstream");
                args.AddArg(remoteName);
                // name:name pushes to a remote branch of the same name (topic:topic), and
                // --set-upstream makes the local branch track it.
                args.AddArg("{0}:{0}", branchName);

                var text = string.Format(CultureInfo.InvariantCulture, "Pushing {0} to {1}", branchName, remoteName);
                log.Info(CultureInfo.InvariantCulture, "{0} from '{1}'", text, Repository.Info.WorkingDirectory);
                return GitShell.ExecuteProgress(args.ToString(), text, Repository.Info.WorkingDirectory, 10)
                    .Do(_ => { }, () => { HeadUpdated = true; });
            });
        }

        /// <summary>
        /// True when an attributes file of the working directory hands files to Git LFS.
        /// </summary>
        public IObservable<bool> IsGitLfsEnabled()
        {
            // True when at least one entry is found; a tree without LFS attributes gives false.
            return LoadGitLfsAttributeEntries().Any();
        }

        /// <summary>
        /// Uploads the Git LFS files of every branch to origin.
        /// </summary>
        public IObservable<ProgressResult> UploadMedia()
        {
            var args = new CommandArguments();
            args.AddArg("lfs");
            args.AddArg("push");
            args.AddArg("--all");
            args.AddArg("origin");
            return Observable.Defer(() => GitShell.ExecuteProgress(args.ToString(), "Uploading media", Repository.Info.WorkingDirectory, 10));
        }

        /// <summary>
        /// The Git LFS entries of the working directory's attributes files, file by file.
        /// </summary>
        public IObservable<GitLfsAttributeEntry> LoadGitLfsAttributeEntries()
        {
            return Observable.Defer(() =>
            {
                var workingDirectory = Repository.Info.WorkingDirectory;
                // The trailing separator limits the skip to files inside .git, so a folder that
                // merely starts with .git, such as .github, is still searched.
                var dotGit = Path.Combine(workingDirectory, ".git") + Path.DirectorySeparatorChar;
                var entries = OperatingSystem.GetFiles(workingDirectory, ".gitattributes", SearchOption.AllDirectories)
                    .Where(file => !file.FullName.StartsWith(dotGit, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(file => file.FullName, StringComparer.OrdinalIgnoreCase)
                    .SelectMany(file => file.ReadLines().Select(line => TryParseMediaEntry(line, file)))
                    .Where(entry => entry != null)
                    .ToList();
                return entries.ToObservable();
            });
        }

        public IObservable<AheadBehind> GetAheadBehindCounts(string branchName)
        {
            Ensure.ArgumentNotNullOrEmptyString(branchName, nameof(branchName));

            return Observable.Defer(() =>
            {
                var branch = Repository.Branches[branchName];
                // A missing branch, or one without a live upstream, gives 0 ahead and 0 behind.
                if (branch == null || branch.TrackedBranch == null || branch.TrackedBranch.Tip == null)
                {
                    return Observable.Return(new AheadBehind(0, 0));
                }
                var details = branch.TrackingDetails;
                return Observable.Return(new AheadBehind(details.AheadBy.GetValueOrDefault(), details.BehindBy.GetValueOrDefault()));
            });
        }

        /// <summary>
        /// True when every commit of the branch (tip) is also on baseBranch.
        /// </summary>
        public IObservable<bool> IsMerged(string tip, string baseBranch)
        {
            return Observable.Defer(() =>
            {
                var branch = Repository.Branches[tip];
                var into = Repository.Branches[baseBranch];
                // A missing or unborn branch has no commits, so it counts as merged; a real branch
                // against a missing or unborn base counts as not merged.
                if (branch == null || branch.Tip == null)
                {
                    return Observable.Return(true);
                }
                if (into == null || into.Tip == null)
                {
                    return Observable.Return(false);
                }
                var mergeBase = Repository.ObjectDatabase.FindMergeBase(branch.Tip, into.Tip);
                // The branch is merged when the merge base is its own tip, which happens when that
                // tip is an ancestor of baseBranch's tip.
                return Observable.Return(mergeBase != null && mergeBase.Sha == branch.Tip.Sha);
            });
        }

        /// <summary>
        /// Deletes the local branches whose remote branch is gone (after a fetch with prune) and
        /// whose commits are all on the default branch; the current and the default branch stay.
        /// </summary>
        public IObservable<Unit> PruneMergedBranches(string defaultBranch)
        {
            return Observable.Defer(() =>
            {
                // Without a known default branch that has commits, nothing is deleted.
                var into = defaultBranch == null ? null : Repository.Branches[defaultBranch];
                if (into == null || into.Tip == null)
                {
                    return Observable.Return(Unit.Default);
                }

                var gone = Repository.Branches
                    .Where(b => !b.IsRemote && !b.IsCurrentRepositoryHead && b.FriendlyName != defaultBranch)
                    .Where(b => b.UpstreamBranchCanonicalName != null && b.TrackedBranch != null && b.TrackedBranch.Tip == null)
                    .Where(b => b.Tip != null && Repository.ObjectDatabase.FindMergeBase(b.Tip, into.Tip)?.Sha == b.Tip.Sha)
                    .Select(b => b.FriendlyName)
                    .ToList();
                foreach (var name in gone)
                {
                    log.Info(CultureInfo.InvariantCulture, "Deleting merged branch '{0}', whose remote branch is gone", name);
                    Repository.Branches.Remove(name);
                }
                return Observable.Return(Unit.Default);
            });
        }

        public IObservable<ICommitModel> GetCommit(Sha sha)
        {
            return Observable.Defer(() =>
            {
                // A null or unknown sha gives null instead of an error.
                var commit = sha == null ? null : Repository.Lookup<Commit>(sha);
                return Observable.Return<ICommitModel>(commit == null ? null : new CommitModel(commit));
            });
        }

        public IObservable<DateTimeOffset?> GetTimestampForCommit(Sha sha)
        {
            return Observable.Defer(() =>
            {
                var commit = sha == null ? null : Repository.Lookup<Commit>(sha);
                // Uses the committer's date, not the author's; an unknown commit gives null.
                return Observable.Return(commit == null || commit.Committer == null ? (DateTimeOffset?)null : commit.Committer.When);
            });
        }

        /// <summary>
        /// The paths of the files in the commit's tree, with '/' between folders.
        /// </summary>
        public IObservable<string> GetPathsInCommitTree(Sha sha)
        {
            return Observable.Defer(() =>
            {
                var commit = sha == null ? null : Repository.Lookup<Commit>(sha);
                if (commit == null)
                {
                    return Observable.Empty<string>();
                }
                // The recursive walk is fully read into a list inside Defer, so the tree is read
                // at subscription.
                return FilesIn(commit.Tree).ToList().ToObservable();
            });
        }

        /// <summary>
        /// The Git LFS entry that a line of an attributes file holds ("pattern ... filter=lfs
        /// ..."), or null.
        /// </summary>
        protected GitLfsAttributeEntry TryParseMediaEntry(string line, IFile file)
        {
            // Blank lines and lines starting with # hold no entry.
            if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith("#", StringComparison.Ordinal))
            {
                return null;
            }

            var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // The first field is the pattern, and some later field must be exactly filter=lfs, so
            // filter=lfs2 does not count. A pattern alone, such as *.psd, gives null.
            if (parts.Length < 2 || !parts.Skip(1).Contains("filter=lfs", StringComparer.Ordinal))
            {
                return null;
            }

            var workingDirectory = Repository.Info.WorkingDirectory;
            // The attributes file's path relative to the working directory, without a leading
            // separator: C:\repo\assets\.gitattributes becomes assets\.gitattributes. A file
            // outside the working directory keeps its full path.
            var relative = file.FullName.StartsWith(workingDirectory, StringComparison.OrdinalIgnoreCase)
                ? file.FullName.Substring(workingDirectory.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                : file.FullName;
            return new GitLfsAttributeEntry(workingDirectory, relative, parts[0]);
        }

        /// <summary>
        /// The changed files of the commit (against its first parent), as git diff-tree names them.
        /// </summary>
        IObservable<GitHub.Helpers.Status> ChangedFiles(Sha sha)
        {
            Ensure.ArgumentNotNull(sha, nameof(sha));

            return Observable.Defer(() =>
            {
                var args = new CommandArguments();
                args.AddArg("diff-tree");
                args.AddArg("--no-commit-id");
                // --root lets a root commit list its files, -r descends into folders, and -z ends
                // each field with NUL so that unusual paths come through unaltered for
                // SplitNameStatusOnFieldTerminators to split.
                args.AddArg("--root");
                args.AddArg("-r");
                args.AddArg("-z");
                args.AddArg("--name-status");
                var commit = Repository.Lookup<Commit>(sha);
                // For a merge commit the first parent is passed explicitly, because diff-tree
                // given a merge commit alone prints no changes; the diff is then against that
                // parent only.
                if (commit != null && commit.Parents.Count() > 1)
                {
                    args.AddArg(commit.Parents.First().Sha);
                }
                args.AddArg(sha);

                var process = GitShell.Execute(args.ToString(), Repository.Info.WorkingDirectory, false);
                return process.TryReparseProcessException()
                    .TakeLast(1)
                    .SelectMany(_ => process.Output)
                    .SplitNameStatusOnFieldTerminators();
            });
        }

        IObservable<Unit> ExecuteGit(CommandArguments args)
        {
            // The process starts anew on each subscription, and git's failures surface through
            // TryReparseProcessException.
            return Observable.Defer(() => GitShell.Execute(args.ToString(), Repository.Info.WorkingDirectory, true).TryReparseProcessException());
        }

        /// <summary>
        /// Shared by the local-commit query and FilterCommits. Topological plus time order lists
        /// children before parents, newest first, and isPublished is stamped on every model.
        /// </summary>
        IReadOnlyList<ICommitModel> QueryCommits(object include, object exclude, int maxCommits, bool isPublished)
        {
            return Repository.Commits.QueryBy(new LibGit2Sharp.CommitFilter
                {
                    IncludeReachableFrom = include,
                    ExcludeReachableFrom = exclude,
                    SortBy = CommitSortStrategies.Topological | CommitSortStrategies.Time
                })
                .Take(maxCommits)
                .Select(c => (ICommitModel)new CommitModel(c, isPublished))
                .ToList();
        }

        static object Committish(object value)
        {
            // A Sha becomes its full text; anything else passes unchanged.
            var sha = value as Sha;
            return sha != null ? sha.FullSha : value;
        }

        static GitHub.Helpers.Status ToStatus(StatusEntry entry)
        {
            var state = entry.State;
            string changeType;
            string oldPath = null;
            // Flags are tested in priority order because one entry can carry several. A conflict
            // outranks everything else, and a file staged as new and then edited (NewInIndex with
            // ModifiedInWorkdir) reports A.
            if (state.HasFlag(FileStatus.Conflicted))
            {
                changeType = "UU";
            }
            else if (state.HasFlag(FileStatus.RenamedInIndex))
            {
                changeType = "R";
                // Only index renames carry an old path, matching GitStatus, which detects renames
                // only in the index.
                oldPath = entry.HeadToIndexRenameDetails.OldFilePath;
            }
            else if (state.HasFlag(FileStatus.NewInIndex))
            {
                changeType = "A";
            }
            else if (state.HasFlag(FileStatus.NewInWorkdir))
            {
                changeType = "??";
            }
            else if (state.HasFlag(FileStatus.DeletedFromIndex) || state.HasFlag(FileStatus.DeletedFromWorkdir))
            {
                changeType = "D";
            }
            else
            {
                // Anything else, such as a modification or a type change in the index or the
                // working directory, reports M.
                changeType = "M";
            }
            return new GitHub.Helpers.Status(changeType, entry.FilePath, oldPath);
        }

        IReadOnlyList<string> DiffForNewFile(string relativePath)
        {
            var gitPath = relativePath.Replace('\\', '/');
            // Builds by hand the header git prints for a new file, with the mode 100644 whatever
            // the file's real mode.
            var lines = new List<string>
            {
                string.Format(CultureInfo.InvariantCulture, "diff --git a/{0} b/{0}", gitPath),
                "new file mode 100644"
            };

            var path = Path.Combine(Repository.Info.WorkingDirectory, relativePath);
            var bytes = File.ReadAllBytes(path);
            // Binary detection is a heuristic over the file's name and bytes; a binary file ends
            // with the Binary files line and no hunk.
            var information = HeuristicFileInformation.GetInformationForBlob(relativePath, new MemoryStream(bytes));
            if (information.IsBinaryFile)
            {
                lines.Add(string.Format(CultureInfo.InvariantCulture, "Binary files /dev/null and b/{0} differ", gitPath));
                return lines;
            }

            // Decoded with the detected encoding, or UTF-8 when none is found. CRLF becomes LF
            // before splitting, so a lone CR stays inside its line.
            var text = (information.TextEncoding ?? Encoding.UTF8).GetString(bytes).Replace("\r\n", "\n").Split('\n').ToList();
            // A final newline leaves an empty last piece: "a\nb\n" splits into a, b and an empty
            // string, which is removed, giving 2 lines and no no-newline marker.
            var endsWithNewLine = text.Count > 0 && text[text.Count - 1].Length == 0;
            if (endsWithNewLine)
            {
                text.RemoveAt(text.Count - 1);
            }
            // An empty file gets only the two header lines and no hunk.
            if (text.Count == 0)
            {
                return lines;
            }

            lines.Add("--- /dev/null");
            lines.Add("+++ b/" + gitPath);
            // One hunk covers every line; 3 lines give @@ -0,0 +1,3 @@.
            lines.Add(string.Format(CultureInfo.InvariantCulture, "@@ -0,0 +1,{0} @@", text.Count));
            lines.AddRange(text.Select(line => "+" + line));
            if (!endsWithNewLine)
            {
                lines.Add(@"\ No newline at end of file");
            }
            return lines;
        }

        static string ReadDotFile(string workingDirectory, string name)
        {
            var path = Path.Combine(workingDirectory, name);
            // A missing file gives null, not an empty string.
            if (!File.Exists(path))
            {
                return null;
            }
            // A BOM is only logged; it does not change how the file is read.
            if (CoreUtility.WasFileWrittenWithBom(path))
            {
                log.Info(CultureInfo.InvariantCulture, "Found a {0} that was written with a BOM", name);
            }
            return File.ReadAllText(path, Encoding.UTF8);
        }

        static IEnumerable<string> FilesIn(Tree tree)
        {
            foreach (var entry in tree)
            {
                // Folders are walked depth first; entries that are neither trees nor blobs, such
                // as submodule commits, are skipped.
                if (entry.TargetType == TreeEntryTargetType.Tree)
                {
                    foreach (var path in FilesIn((Tree)entry.Target))
                    {
                        yield return path;
                    }
                }
                else if (entry.TargetType == TreeEntryTargetType.Blob)
                {
                    yield return entry.Path.Replace('\\', '/');
                }
            }
        }
    }
}
