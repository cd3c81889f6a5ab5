/*
 * Wraps a git repository with write operations, each returned as an IObservable. Most operations
 * run the git command line through GitShell in the working directory, while a few edit dot files
 * or change LibGit2Sharp config, refs and index directly. Many of them build their work inside
 * Observable.Defer, so it starts on subscription. Many also attach a Do callback that sets the
 * inherited HeadUpdated or WorkingDirectoryUpdated flags when they error or complete. Composite
 * flows chain these pieces: Commit stages paths and then calls CreateCommit, CheckoutBranch builds
 * checkout arguments and then looks the branch up, and SyncPull falls back from a failed pull to
 * AbortRebaseOrMerge and a merge.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.IO;
using IFile = GitHub.IO.IFile;
using GitHub.Models;
using GitHub.Primitives;
using LibGit2Sharp;
using NLog;
using GitHub.RepositoryConnections;
using ReactiveUI;

namespace GitHub
{
    /// <summary>
    /// Represents a connection that can write to a repo.
    /// You can initiate one of these only from a <see cref="GitHub.SingleRepositoryConnection">RepositoryConnection</see>
    /// </summary>
    public sealed class ExclusiveRepositoryConnection : ConcurrentRepositoryConnection, IExclusiveRepositoryConnection
    {
        /// <summary>
        /// Progress text passed to GitShell for each pull that PullCurrentBranch starts.
        /// </summary>
        private const string defaultProgressTextOnPull = "Pulling current branch";
        /// <summary>
        /// Receives merge-commit and merge-conflict counts from MergeBranch and SyncPull; no other
        /// member uses it.
        /// </summary>
        private readonly IUsageTracker usageTracker;

        /// <summary>
        /// The repository, git process runner, LFS smudge tail and operating-system wrapper go to
        /// the base class; this class keeps only the usage tracker.
        /// </summary>
        public ExclusiveRepositoryConnection(
            IRepository libgitRepository, 
            IGitProcessExecutor shell, 
            IGitLfsSmudgeTail smudgeTail,
            IOperatingSystem os,
            IUsageTracker usageTracker)
            : base(libgitRepository, shell, smudgeTail, os)
        {
            this.usageTracker = usageTracker;
        }

        /// <summary>
        /// Appends ignoreSpec to the working directory's root .gitignore and leaves existing lines
        /// alone. The newline handling follows the file's current ending: "bin" plus newline
        /// becomes "bin", newline, "obj", newline; "bin" without a newline becomes "bin", newline,
        /// "obj"; an empty file becomes just "obj".
        /// </summary>
        public IObservable<Unit> AddIgnore(string ignoreSpec)
        {
            // The Do after the Defer sets WorkingDirectoryUpdated whether the edit errored or
            // completed, but not per emitted value.
            return Observable
                .Defer(() =>
                {
                    var ignoreFilePath = Path.Combine(Repository.Info.WorkingDirectory, ".gitignore");
                    if (!OperatingSystem.FileExists(ignoreFilePath))
                    {
                        WriteDotFile(".gitignore", null);
                    }

                    // The file is read through the OperatingSystem wrapper; a missing file is
                    // treated as empty text.
                    var gitignoreFile = OperatingSystem.GetFile(ignoreFilePath);
                    var gitignore = gitignoreFile.Exists ? gitignoreFile.ReadAllText() : String.Empty;
                    
                    // This means non-empty rather than present on disk, so a zero-length file
                    // behaves like a missing one and gets no leading newline.
                    var exists = gitignore.Length > 0;
                    // Ordinal match against Environment.NewLine, so on a platform whose newline is
                    // "\r\n" a file ending in a bare "\n" counts as having no trailing newline and
                    // gets another one before the spec.
                    var trailingNewline = gitignore.EndsWith(Environment.NewLine, StringComparison.Ordinal);
                    if (!trailingNewline)
                    {
                        if (exists)
                        {
                            gitignoreFile.AppendText(Environment.NewLine);
                        }
                    }

                    // The spec is appended verbatim; one already present in the file is added a
                    // second time.
                    gitignoreFile.AppendText(ignoreSpec);
                    if (trailingNewline) // also have a trailing new line
                    {
                        gitignoreFile.AppendText(Environment.NewLine);
                    }

                    return Observable.Return(Unit.Default);
                })
                .Do(_ => { }, ex => { WorkingDirectoryUpdated = true; }, () => { WorkingDirectoryUpdated = true; });
        }

        /// <summary>
        /// Rewrites .gitignore without every line that equals ignoreSpec under ordinal comparison
        /// with no trimming, so "obj " does not remove "obj". A missing file or a null or empty
        /// spec leaves the disk untouched, yet the observable still completes and sets
        /// WorkingDirectoryUpdated.
        /// </summary>
        public IObservable<Unit> RemoveIgnore(string ignoreSpec)
        {
            return Observable
                .Defer(() =>
                {
                    var ignoreFilePath = Path.Combine(Repository.Info.WorkingDirectory, ".gitignore");

                    if (OperatingSystem.FileExists(ignoreFilePath) && !string.IsNullOrEmpty(ignoreSpec))
                    {
                        // File.ReadLines is lazy; the ToList below reads the whole file before
                        // WriteAllLines opens the same path for writing.
                        var entries = File.ReadLines(ignoreFilePath);
                        var filteredEntries = entries.Where(l => l != ignoreSpec).ToList();
                        // WriteAllLines ends every line with Environment.NewLine, so a file
                        // without a final newline gains one and line endings take the platform
                        // form.
                        File.WriteAllLines(ignoreFilePath, filteredEntries);
                    }

                    return Observable.Return(Unit.Default);
                })
                .Do(_ => { }, ex => { WorkingDirectoryUpdated = true; }, () => { WorkingDirectoryUpdated = true; });
        }

        /// <summary>
        /// Argument checks run on the calling thread and throw at once, while the index work and
        /// git processes start only on subscription. The result emits the commit at the head once
        /// git has committed.
        /// </summary>
        public IObservable<Commit> Commit(IReadOnlyList<IStageable> pathsToCommit, string commitMessage)
        {
            Ensure.ArgumentNotNull(pathsToCommit, nameof(pathsToCommit));
            Ensure.ArgumentNotNullOrEmptyString(commitMessage, nameof(commitMessage));

            // An empty list is rejected before the index is touched.
            if (pathsToCommit.IsEmpty())
            {
                throw new ArgumentException("Cannot create an empty commit", nameof(pathsToCommit));
            }

            log.Info("Creating Commit");

            return Observable.Defer(
                () =>
                {
                    // Being inside Defer, this tests the thread that subscribes, not the one that
                    // called Commit.
                    Ensure.NotOnUIThread();
                    // The first commit's a bit ↑↓ lonely
                    if (Repository.Head.Tip == null)
                    {
                        // WHEN ALL YOU GOT'S A HAMMER
                        Repository.Index.Clear();
                    }
                    else if (Repository.Index.IsFullyMerged)
                    {
                        // With history and no unresolved conflicts, the index is reset to the head
                        // commit's tree, dropping anything staged earlier so the commit holds only
                        // the selected paths. While conflicts remain (IsFullyMerged false) the
                        // index is kept as it is, and on an unborn branch it was emptied above
                        // instead.
                        Repository.Index.Replace(Repository.Head.Tip);
                    }
                    // git add runs as its own process and reads the index from disk.
                    Repository.Index.Write();

                    log.Info("Creating new commit with {0} file(s). {1}", pathsToCommit.Count(), commitMessage);
                    // Concat subscribes to each Stage observable only after the previous one
                    // completes, so staging runs one path at a time; ContinueAfter starts
                    // CreateCommit once all of them are done.
                    return pathsToCommit
                        .Select(x => x.Stage(this))
                        .Concat()
                        .ContinueAfter(() => CreateCommit(commitMessage));
                });
        }

        /// <summary>
        /// Checks out branch, creating a local tracking branch when the name refers to or matches a
        /// remote branch, and emits the local Branch afterwards. The checks and the argument
        /// building run on the call rather than on subscription, so a missing remote branch throws
        /// from this method directly.
        /// </summary>
        public IObservable<Branch> CheckoutBranch(string branch)
        {
            Ensure.NotOnUIThread();

            // Only a space is rejected; other characters reach git as given.
            if (branch.Contains(" "))
            {
                throw new ArgumentException("Branch names cannot contain spaces");
            }

            // Unescape slashes in local branch names.
            string safeBranchName = branch.Replace("%2F", "/");

            var args = new CommandArguments();
            args.AddArg("checkout");

            // "origin/feature/x" (or "origin%2Ffeature%2Fx") takes this path; "pr/12" skips it
            // despite its slash and goes on to the local and remote lookups below.
            if (safeBranchName.Contains("/") && !safeBranchName.StartsWith("pr/", StringComparison.OrdinalIgnoreCase))
            {
                // If a branch is given with a slash, we assume it is a remote branch since it can't be local.
                // We also special case "pr/" branches, since we need to create tracking branches for them
                // rather than just checking them out.
                var remoteBranch = Repository.Branches[safeBranchName];

                // If the remote branch doesn't exist, throw exception to avoid creating unusable local branches (#320)
                if (remoteBranch == null)
                {
                    string message = String.Format(CultureInfo.InvariantCulture,
                        "Branch {0} does not exist in repository", safeBranchName);
                    throw new BranchDoesNotExistException(message);
                }

                int parts;
                using (var remote = Repository.Network.Remotes[remoteBranch.RemoteName])
                {
                    // parts is the remote name's length plus one for its slash, e.g. 7 for
                    // "origin"; the using block disposes the Remote handle.
                    parts = remote.Name.Length + 1;
                }

                // "origin/feature/x".Substring(7) gives "feature/x", so the local name keeps every
                // segment after the remote name.
                String localName = remoteBranch.FriendlyName.Substring(parts);

                // For the example the command becomes "checkout -b feature/x --track
                // refs/remotes/origin/feature/x".
                args.AddArg("-b");
                args.AddArg(localName);
                args.AddArg("--track");
                args.AddArg(remoteBranch.CanonicalName);
            }
            else if (Repository.Branches[safeBranchName] != null)
            {
                // If local branch exists, check it out and assume that it is a merge of remote too.
                args.AddArg(safeBranchName);
            }
            else
            {
                // Otherwise find the first remote that has this branch and check it out as a tracking branch.
                var found = false;
                // The first remote in GetRemotesSafe order that has the branch wins: "main"
                // becomes "origin/main" if that remote branch exists, and "pr/12" becomes a
                // tracking branch of, say, "origin/pr/12".
                foreach (var remote in Repository.GetRemotesSafe())
                {
                    string remoteBranchName = remote.Key + '/' + safeBranchName;
                    var remoteBranch = Repository.Branches[remoteBranchName];

                    if (remoteBranch != null)
                    {
                        args.AddArg("-b");
                        args.AddArg(safeBranchName);
                        args.AddArg("--track");
                        args.AddArg(remoteBranchName);

                        found = true;
                        break;
                    }
                }

                // If we haven't found the requested branch in any remotes, pass it along verbatim.
                if (!found)
                {
                    args.AddArg(safeBranchName);
                }
            }

            string repoPath = Repository.Info.WorkingDirectory;
            string toLog = string.Format(CultureInfo.InvariantCulture, "Checking out branch: {0} - {1}", repoPath,
                    safeBranchName);

            log.Info(toLog);

            // The checkout runs with progress reporting. After it finishes, GetBranch looks up the
            // unescaped name and clears tracking for "pr/" branches. HeadUpdated is set on error
            // or completion.
            return
                SmudgeTail.Tail(GitShell.ExecuteProgress(args.ToString(), toLog, repoPath, 10))
                    .ContinueAfter(() => GetBranch(branch, safeBranchName, true))
                    .Do(_ => { }, e => { HeadUpdated = true; }, () => { HeadUpdated = true; });
        }

        /// <summary>
        /// When remoteName is given, creates safeLocalName as a branch tracking remoteName, checks
        /// out treeish, and emits the local branch. Here remoteName is the start point of "git
        /// branch --track". A null treeish or localName throws on the call.
        /// </summary>
        public IObservable<Branch> CheckoutTreeish(string treeish, string localName, string remoteName)
        {
            Ensure.ArgumentNotNull(treeish, nameof(treeish));
            Ensure.ArgumentNotNull(localName, nameof(localName));

            if (remoteName == null)
            {
                // Without a remote no branch is created; the result is the head's branch after a
                // plain checkout.
                return CheckoutTreeish(treeish).Select(head => head.HeadBranch);
            }

            // Unescape slashes in treeish and local branch names.
            string safeTreeish = treeish.Replace("%2F", "/");
            string safeLocalName = localName.Replace("%2F", "/");

            // Builds, for example, "branch --track feature/x origin/feature/x".
            var args = new CommandArguments();
            args.AddArg("branch");
            args.AddArg("--track");
            args.AddArg(safeLocalName);
            args.AddArg(remoteName);

            // BranchAlreadyExistsException becomes an empty completion, so calling again for an
            // existing local branch still reaches the checkout; other errors end the chain.
            // ContinueAfter starts the checkout only once branch creation is over.
            return GitShell.Execute(args.ToString(), Repository.Info.WorkingDirectory, true)
                .TryReparseProcessException()
                .Catch((BranchAlreadyExistsException ex) => Observable.Empty<Unit>())
                .ContinueAfter(() => CheckoutTreeish(safeTreeish))
                .Select(_ => 
                {
                    // The lookup uses safeLocalName, the same unescaped name the branch was
                    // created under.
                    var branch = Repository.GetBranchSafe(safeLocalName);
                    if (branch is null)
                    {
                        throw new InvalidOperationException($"Branch '{treeish}' not found");
                    }
                    return branch;
                })
                .Do(_ => { }, e => { HeadUpdated = true; }, () => { HeadUpdated = true; });
        }

        /// <summary>
        /// Checks out a tree-ish
        /// </summary>
        public IObservable<Head> CheckoutTreeish(string treeish)
        {
            // Runs "checkout <treeish>" on subscription and emits one Head that describes the
            // repository head and whether it is detached.
            return Observable.Defer(
                () =>
                {
                    // Inside Defer, so a null treeish surfaces as OnError at subscription rather
                    // than as a throw from the call.
                    Ensure.ArgumentNotNull(treeish, "treeish");

                    var args = new CommandArguments();
                    args.AddArg("checkout");
                    args.AddArg(treeish);
                        
                    string logstring = string.Format(CultureInfo.InvariantCulture, "Checking out treeish: {0}@{1}",
                        Repository.Info.WorkingDirectory,
                        treeish);

                    log.Info(logstring);

                    // AsCompletion collapses the progress output before the Select, which reads
                    // Repository.Head and the detached flag only after git has finished.
                    return
                        SmudgeTail.Tail(GitShell.ExecuteProgress(args.ToString(), logstring, Repository.Info.WorkingDirectory, 10))
                        .AsCompletion()
                        .Select(_ => new Head(Repository.Head, Repository.Info.IsHeadDetached))
                        .Do(_ => { }, e => { HeadUpdated = true; }, () => { HeadUpdated = true; });
                });
        }

        /// <summary>
        /// Writes the origin config at call time, not on subscription, and returns an
        /// already-completed Unit. Nothing is written when the stored URL already equals originUrl.
        /// </summary>
        public IObservable<Unit> SaveOriginUrl(string originUrl)
        {
            var url = Repository.GetRemoteOriginUrl();
            // An empty stored URL counts as none, so a blank stored origin and a null originUrl
            // compare equal and skip the write.
            if (string.IsNullOrEmpty(url))
                url = null;

            if (url != originUrl)
            {
                if (string.IsNullOrEmpty(originUrl))
                {
                    Repository.Config.Unset("remote.origin.url");
                    Repository.Config.Unset("remote.origin.fetch");
                }
                else
                {
                    Repository.Config.Set("remote.origin.url", originUrl);
                    Repository.Config.Set("remote.origin.fetch", "+refs/heads/*:refs/remotes/origin/*");
                }
            }

            return Observable.Return(Unit.Default);
        }

        /// <summary>
        /// Makes the same config edit as SaveOriginUrl, but on subscription and without comparing
        /// against the stored value.
        /// </summary>
        public IObservable<Unit> SetRemoteOriginUrl(UriString url)
        {
            return Observable
                .Defer(() =>
                {
                    if (string.IsNullOrEmpty(url))
                    {
                        Repository.Config.Unset("remote.origin.url");
                        Repository.Config.Unset("remote.origin.fetch");
                    }
                    else
                    {
                        Repository.Config.Set("remote.origin.url", url.ToString());
                        Repository.Config.Set("remote.origin.fetch", "+refs/heads/*:refs/remotes/origin/*");
                    }

                    return Observable.Return(Unit.Default);
                });
        }

        /// <summary>
        /// Concat runs the local fix first and the global one after it; only completion is
        /// reported.
        /// </summary>
        public IObservable<Unit> FixUpBadProxyConfig()
        {
            return FixUpBadProxyConfig(ConfigurationLevel.Local)
                .Concat(FixUpBadProxyConfig(ConfigurationLevel.Global))
                .AsCompletion();
        }

        private IObservable<Unit> FixUpBadProxyConfig(ConfigurationLevel configurationLevel)
        {
            return Observable.Defer(() =>
            {
                // "MISSING" as the default makes an absent key non-empty, so only a key that is
                // present with an empty value is removed, and a real proxy setting stays.
                var proxyValue = Repository.Config.GetWithDefault<string>("http.proxy", "MISSING");
                if (string.IsNullOrEmpty(proxyValue))
                {
                    log.Warn("The config value 'http.proxy' is null. Going to remove it from: '{0}'", configurationLevel);
                    Repository.Config.Unset("http.proxy", configurationLevel);
                }
                return Observable.Return(Unit.Default);
            });
        }

        /// <summary>
        /// Passes gitIgnore to WriteDotFile. A null or empty text deletes an existing file,
        /// whitespace-only text changes nothing, and identical text is not rewritten.
        /// WorkingDirectoryUpdated is set only if the write did not throw.
        /// </summary>
        public IObservable<Unit> SaveGitIgnoreFile(string gitIgnore)
        {
            return Observable.Defer<Unit>(() =>
            {
                WriteDotFile(".gitignore", gitIgnore);
                WorkingDirectoryUpdated = true;
                return Observable.Return(Unit.Default);
            });
        }    

        /// <summary>
        /// Applies the same WriteDotFile rules to .gitattributes.
        /// </summary>
        public IObservable<Unit> SaveGitAttributesFile(string gitAttributes)
        {
            return Observable.Defer<Unit>(() =>
            {
                WriteDotFile(".gitattributes", gitAttributes);
                WorkingDirectoryUpdated = true;
                return Observable.Return(Unit.Default);
            });
        }    

        /// <summary>
        /// Merges a branch to the current checkout
        /// </summary>
        /// <param name="baseBranchName">The source branch that the current branch should get updated with</param>
        /// <returns>success result</returns>
        public IObservable<Unit> MergeBranch(string baseBranchName)
        {
            var args = new CommandArguments();
            args.AddArg("merge");
            // "--no-ff" makes git record a merge commit even where a fast-forward would do.
            args.AddArg("--no-ff");
            args.AddArg(baseBranchName);

            // A MergeConflictsGitException adds to the conflict count, and a completed merge adds
            // to the merge-commit count. Every outcome, including other errors, sets both flags.
            return ExecutePGitCommand(args)
                .Do(_ => {}, e =>
                {
                    if (e is MergeConflictsGitException)
                        usageTracker.IncrementMergeConflictCount();
                    HeadUpdated = true;
                    WorkingDirectoryUpdated = true;
                },
                () =>
                {
                    usageTracker.IncrementMergeCommitCount();
                    HeadUpdated = true;
                    WorkingDirectoryUpdated = true;
                });
        }

        /// <summary>
        /// On a thread-pool task, runs "submodule sync" and then "submodule update --init" for the
        /// repository, then for each submodule found, depth-first. The task becomes an observable
        /// that sets both flags when it ends, either way.
        /// </summary>
        public IObservable<Unit> UpdateSubmodules()
        {
            return Task.Run(async () =>
            {
                Ensure.NotOnUIThread();

                // Submodules are walked depth-first through an explicit stack. Each submodule
                // repository is disposed once it has been processed; the top one is kept.
                var repoStack = new Stack<IRepository>();
                repoStack.Push(Repository);

                while (repoStack.Count > 0)
                {
                    var repo = repoStack.Pop();

                    try
                    {
                        var syncArgs = new CommandArguments();
                        syncArgs.AddArg("submodule");
                        syncArgs.AddArg("sync");
                        // Each command is awaited before the next starts. An error from either one
                        // ends the task, and the finally block still disposes the current
                        // submodule repository.
                        await ExecutePGitCommand(syncArgs);

                        var updateArgs = new CommandArguments();
                        updateArgs.AddArg("submodule");
                        updateArgs.AddArg("update");
                        updateArgs.AddArg("--init");
                        await ExecutePGitCommand(updateArgs);

                        // Add any submodules to the repo stack
                        if (repo.Submodules != null)
                        {
                            foreach (var submodule in repo.Submodules)
                            {
                                // Opens each submodule from "<parent working directory>/<submodule
                                // path>/.git". Children are pushed only after their parent's
                                // commands have run.
                                var path = Path.Combine(repo.Info.WorkingDirectory, submodule.Path, ".git");
                                repoStack.Push(new Repository(path));
                            }
                        }
                    }
                    finally
                    {
                        // The top-level Repository belongs to this connection and is not
                        // disposed here.
                        if (repo != Repository)
                        {
                            repo?.Dispose();
                        }
                    } 
                }
            })
            .ToObservable()
            .Do(_ => { }, e => { HeadUpdated = true; WorkingDirectoryUpdated = true; },
                () => { HeadUpdated = true; WorkingDirectoryUpdated = true; });
        }

        /// <summary>
        /// Resets the index and working tree hard. A null commitSha adds no target, so git resets
        /// to HEAD and only discards local changes.
        /// </summary>
        public IObservable<Unit> ResetHard(string commitSha)
        {
            var args = new CommandArguments();
            args.AddArg("reset");
            args.AddArg("--hard");
            if (commitSha != null)
            {
                args.AddArg(commitSha);
            }

            return ExecutePGitCommand(args)
                .Do(_ => { }, e => { HeadUpdated = true; WorkingDirectoryUpdated = true; }, () => { HeadUpdated = true; WorkingDirectoryUpdated = true; });
        }

        /// <summary>
        /// Undoes the tip commit: one with parents goes to UndoCommit, a root commit to
        /// UndoInitialCommit. A null sha throws on the call, while a non-tip sha is delivered as
        /// OnError.
        /// </summary>
        public IObservable<Unit> ResetToCommit(string commitSha, bool useParent)
        {
            Ensure.ArgumentNotNull(commitSha, nameof(commitSha));
            Ensure.NotOnUIThread();

            if (!Repository.IsTip(commitSha))
            {
                var message = string.Format(CultureInfo.InvariantCulture, "Cannot undo commit '{0}' because it is not the tip", commitSha);
                return Observable.Throw<Unit>(new InvalidOperationException(message));
            }

            var tip = Repository.Head.Tip;
            return tip.Parents.Any()
                ? UndoCommit(commitSha, useParent)
                : UndoInitialCommit();
        }

        public IObservable<Unit> RevertCommit(string commitSha)
        {
            // "git revert" records a new commit that inverts commitSha. The flags are set only on
            // completion, so a failed revert leaves them unset.
            var args = new CommandArguments();
            args.AddArg("revert");
            args.AddArg(commitSha);

            return ExecutePGitCommand(args)
                .Do(_ => { }, () => { HeadUpdated = true; WorkingDirectoryUpdated = true; });
        }

        public IObservable<ProgressResult> SyncPull(string branchName, PullStrategy pullStrategy)
        {
            // On merge conflicts, counts the conflict, aborts, and merges the tracked branch of
            // branchName instead. If local changes block the pull, retries as a merge pull. The
            // flags are set only when the final result completes.
            return PullCurrentBranch(pullStrategy)
                .Catch((Exception e) =>
                {
                    // The first Catch sees every error and rethrows anything but a conflict
                    // unchanged. That rethrow lets the second Catch handle
                    // PullWithWorkingDirectoryChangesGitException, including one raised by the
                    // fallback merge.
                    if (e is MergeConflictsGitException || e is MergeConflictsInRebaseGitException)
                    {
                        usageTracker.IncrementMergeConflictCount();

                        log.Debug("Conflict when pulling with rebase. Abort and try to merge instead.", e);

                        // After the abort, the fallback merge reports a single ProgressResult of
                        // 100 with empty text.
                        return AbortRebaseOrMerge()
                            .SelectMany(_ => MergeCurrentBranch(branchName));
                    }

                    return Observable.Throw<ProgressResult>(e);
                })
                .Catch((PullWithWorkingDirectoryChangesGitException e) => PullCurrentBranch(PullStrategy.Merge))
                .Do(_ => { },
                    () =>
                    {
                        HeadUpdated = true;
                        WorkingDirectoryUpdated = true;
                    });
        }

        /// <summary>
        /// Decides from the git directory (Info.Path), at call time: a rebase-merge or rebase-apply
        /// directory means a rebase, and a MERGE_HEAD file means a merge. Rebase is checked first,
        /// and with neither present it logs a warning and completes without running git.
        /// </summary>
        public IObservable<Unit> AbortRebaseOrMerge()
        {
            var args = new CommandArguments();

            if (OperatingSystem.DirectoryExists(Path.Combine(Repository.Info.Path, "rebase-merge")) ||
                OperatingSystem.DirectoryExists(Path.Combine(Repository.Info.Path, "rebase-apply")))
            {
                args.AddArg("rebase");
                args.AddArg("--abort");
                return ExecutePGitCommand(args)
                    .Do(_ => { }, ex => { HeadUpdated = true; WorkingDirectoryUpdated = true; }, () => { HeadUpdated = true; WorkingDirectoryUpdated = true; });
            }
            
            if (OperatingSystem.FileExists(Path.Combine(Repository.Info.Path, "MERGE_HEAD")))
            {
                args.AddArg("merge");
                args.AddArg("--abort");
                return ExecutePGitCommand(args)
                    .Do(_ => { }, ex => { HeadUpdated = true; WorkingDirectoryUpdated = true; }, () => { HeadUpdated = true; WorkingDirectoryUpdated = true; });
            }


            log.Warn(CultureInfo.InvariantCulture, "Was asked to abort merge, but {0} has no merge in progress", Repository.Info.WorkingDirectory);
            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> MergeOrigin(string branch)
        {
            var args = new CommandArguments();
            args.AddArg("merge");
            // Unlike MergeBranch there is no --no-ff, so git may fast-forward. MergeCurrentBranch
            // passes the tracked branch's friendly name here, such as "origin/main".
            args.AddArg(branch);

            return ExecutePGitCommand(args)
                .Do(_ => { }, e => { HeadUpdated = true; WorkingDirectoryUpdated = true; }, () => { HeadUpdated = true; WorkingDirectoryUpdated = true; });
        }
        
        public IObservable<ProgressResult> PullCurrentBranch(PullStrategy pullStrategy)
        {
            // Built on subscription, so the head name is read then. Rebase on main gives "pull
            // --progress --rebase --prune origin main", and any other strategy puts "--no-rebase"
            // in its place. --prune drops remote-tracking branches that are gone from origin.
            return Observable.Defer(() =>
            {
                var args = new CommandArguments();
                args.AddArg("pull");
                args.AddArg("--progress");
                if (pullStrategy == PullStrategy.Rebase)
                {
                    args.AddArg("--rebase");
                }
                else
                {
                    // Newer git stops a pull of diverged branches that names no way to join them;
                    // --no-rebase merges, as git did before.
                    args.AddArg("--no-rebase");
                }
                args.AddArg("--prune");
                args.AddArg("origin");
                args.AddArg(Repository.Head.FriendlyName);

                // A PermissionDeniedException is rethrown as a ReadPermissionDeniedException
                // wrapping it; the flags are set on error or completion.
                return GitShell
                    .ExecuteProgress(args.ToString(), defaultProgressTextOnPull, Repository.Info.WorkingDirectory, 40)
                    .Catch((PermissionDeniedException e) => Observable.Throw<ProgressResult>(new ReadPermissionDeniedException(e)))
                    .Do(_ => { }, e => { HeadUpdated = true; WorkingDirectoryUpdated = true; }, () => { HeadUpdated = true; WorkingDirectoryUpdated = true; });
            });
        }

        /// <summary>
        /// Discards one file's changes. An untracked file is deleted, and a tracked one is restored
        /// from HEAD, overwriting staged and unstaged edits. WorkingDirectoryUpdated is set either
        /// way.
        /// </summary>
        public IObservable<Unit> DiscardChanges(UncommittedFile file)
        {
            return Observable.Defer(() =>
            {
                if (file.IsUntracked)
                {
                    // it's untracked so we just try to delete it (it might be locked or something) and carry on
                    var fi = new FileInfo(file.FullPath);
                    // Retry(3) makes up to three delete attempts in all. If every attempt fails,
                    // the error is shown to the user via the main-thread scheduler and the
                    // observable still completes normally. FileInfo.Delete on a missing file does
                    // not throw.
                    return
                        Observable.Defer(() => { fi.Delete(); return Observable.Return(Unit.Default); })
                        .Retry(3)
                        .Catch(
                            (Exception ex) =>
                                Observable.Defer(() =>
                                {
                                    StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.DiscardFileChangesFailed,
                                        file.FullPath);
                                    return Observable.Return(Unit.Default);
                                })
                                .SubscribeOn(RxApp.MainThreadScheduler)
                        );
                }
                var args = new CommandArguments();
                args.AddArg("checkout");
                args.AddArg("HEAD");
                // Quoting keeps paths with spaces intact, and "--" stops a path that looks like an
                // option from being read as one.
                args.AddArg("-- \"{0}\"", file.RelativeFilePath);

                return
                    GitShell.Execute(args.ToString(), Repository.Info.WorkingDirectory, true)
                    .TryReparseProcessException();
            })
            .Do(_ => { }, ex => { WorkingDirectoryUpdated = true; }, () => { WorkingDirectoryUpdated = true; });
        }

        /// <summary>
        /// Applies patchContents to the index only (--cached), leaving the working tree alone.
        /// --unidiff-zero accepts hunks without context lines. An empty patch throws on the call.
        /// </summary>
        public IObservable<Unit> StagePatch(string patchContents)
        {
            Ensure.ArgumentNotNullOrEmptyString(patchContents, nameof(patchContents));

            return Observable.Defer(() =>
            {
                var tempFile = OperatingSystem.CreateTempFile();
                // The added "\n" ends the last patch line with a newline, which git apply needs.
                tempFile.WriteAllText(patchContents + "\n");

                var args = new CommandArguments();
                args.AddArg("apply");
                args.AddArg("--unidiff-zero");
                args.AddArg("--whitespace=nowarn");
                args.AddArg("--cached");
                args.AddArg("\"{0}\"", tempFile.FullName);

                // The temp file is deleted once the whole chain, including the diagnostic rerun,
                // errors or completes.
                return ExecutePGitCommand(args)
                    .Catch((ProcessException ex) =>
                    {
                        // The same argument list is extended in place with "-v --check", which
                        // only checks the patch and reports verbose reasons. If that run fails
                        // too, the patch is logged and its error is passed on.
                        args.AddArg("-v");
                        args.AddArg("--check");
                        // try and get better error info
                        return ExecutePGitCommand(args)
                        .Catch((ProcessException traceException) =>
                        {
                            log.Warn("-----");
                            log.Warn("Patch could not be applied:");
                            log.Warn(patchContents);
                            log.Warn("-----");
                            return Observable.Throw<Unit>(traceException);
                        });
                    })
                    .Do(_ => { }, ex => { tempFile.Delete(); }, () => { tempFile.Delete(); });
            });
        }

        /// <summary>
        /// Runs git commit with the provided message.
        /// </summary>
        public IObservable<Commit> CreateCommit(string message)
        {
            // The message goes into a temp file passed with -F, so multi-line text and quotes need
            // no command-line escaping. After git exits, Head.Tip is emitted as the new commit.
            // The temp file is deleted either way, and the outer Do sets both flags.
            return Observable.Defer(() =>
            {
                var tempFile = OperatingSystem.CreateTempFile();
                tempFile.WriteAllText(message);

                var args = new CommandArguments();
                args.AddArg("commit");
                args.AddArg("-F");
                args.AddArg("\"{0}\"", tempFile.FullName);

                return
                    ExecutePGitCommand(args)
                        .Select(_ => Repository.Head.Tip)
                        .Do(_ => { }, ex => { tempFile.Delete(); }, () => { tempFile.Delete(); });
            })
            .Do(x => { }, e => { HeadUpdated = true; WorkingDirectoryUpdated = true; }, () => { HeadUpdated = true; WorkingDirectoryUpdated = true; });
        }

        /// <summary>
        /// "add --all" on the quoted path stages additions, edits and deletions under it; only
        /// completion is reported.
        /// </summary>
        public IObservable<Unit> StagePath(string relativePath)
        {
            return Observable.Defer(() =>
            {
                var args = new CommandArguments();
                args.AddArg("add");
                args.AddArg("--all");
                args.AddArg("\"{0}\"", relativePath);

                return ExecutePGitCommand(args).AsCompletion();
            });
        }

        /// <summary>
        /// "reset --mixed" moves the branch and index to the target but keeps the working tree, so
        /// the undone changes stay as unstaged edits. With useParent, "abc123" becomes "abc123^",
        /// its parent. The flags are set only on success.
        /// </summary>
        IObservable<Unit> UndoCommit(string commitSha, bool useParent)
        {
            var args = new CommandArguments();
            args.AddArg("reset");
            args.AddArg("--mixed");
            args.AddArg(string.Format(CultureInfo.InvariantCulture, "{0}{1}", commitSha, useParent ? "^" : ""));

            return ExecutePGitCommand(args)
                .Do(_ => { }, () => { HeadUpdated = true; WorkingDirectoryUpdated = true; });
        }

        /// <summary>
        /// A root commit has no parent to reset to, so the branch reference itself is removed,
        /// leaving the branch unborn. The index is then emptied and written so every file shows as
        /// untracked. A detached head is refused with an error, and HeadUpdated is set either way.
        /// </summary>
        IObservable<Unit> UndoInitialCommit()
        {
            return Observable.Defer(() =>
            {
                Ensure.NotOnUIThread();
                if (Repository.Info.IsHeadDetached)
                {
                    return Observable.Throw<Unit>(new InvalidOperationException("Can't undo initial commit when head is detached."));
                }

                Repository.Refs.Remove(Repository.Head.CanonicalName);
                Repository.Index.Clear();
                Repository.Index.Write();

                return Observable.Return(Unit.Default);
            })
                .Do(_ => { }, ex => { HeadUpdated = true; }, () => { HeadUpdated = true; });
        }

        IObservable<ProgressResult> MergeCurrentBranch(string branchName)
        {
            // Merges the upstream of branchName through MergeOrigin and maps its result to one
            // finished progress value.
            var branch = Repository.GetBranchSafe(branchName);

            return MergeOrigin(branch.TrackedBranch.FriendlyName)
                .Select(_ => new ProgressResult(100, ""));
        }

        /// <summary>
        /// The lookup of safeBranchName runs inside Defer, so a missing branch becomes OnError,
        /// with a message that quotes the original branchName.
        /// </summary>
        IObservable<Branch> GetBranch(string branchName, string safeBranchName, bool disableTrackingPrBranches)
        {
            return Observable.Defer(() =>
            {
                var branch = Repository.GetBranchSafe(safeBranchName);

                if (branch == null)
                {
                    throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "Branch '{0}' not found", branchName));
                }

                // Disable tracking for pr/ branches since we don't want to push them back to the remote branch.
                if (disableTrackingPrBranches)
                {
                    DisableTrackingBranchForPrBranches(branchName);
                }

                return Observable.Return(branch);
            });
        }

        /// <summary>
        /// Execute a "P/Invoked" git command.
        /// </summary>
        IObservable<Unit> ExecutePGitCommand(CommandArguments args)
        {
            // Runs args in the working directory and passes errors through
            // TryReparseProcessException. Callers then match typed exceptions such as
            // MergeConflictsGitException on the result.
            return GitShell.Execute(args.ToString(), Repository.Info.WorkingDirectory, true)
                .TryReparseProcessException();
        }

        /// <summary>
        /// Rules: an existing file with null or empty contents is deleted; identical text is left
        /// untouched; whitespace-only contents are never written; otherwise the file is created or
        /// overwritten with contents.
        /// </summary>
        void WriteDotFile(string filename, string contents)
        {
            string oldText = null;
            var filePath = Path.Combine(Repository.Info.WorkingDirectory, filename);
            if (File.Exists(filePath))
            {
                if (string.IsNullOrEmpty(contents))
                {
                    File.Delete(filePath);
                    return;
                }

                oldText = File.ReadAllText(filePath);
            }

            if (oldText != contents && !String.IsNullOrWhiteSpace(contents))
                File.WriteAllText(filePath, contents);
        }

        void DisableTrackingBranchForPrBranches(string branchName)
        {
            // The "pr/" prefix match ignores case; other names, and branches not found, are left
            // alone.
            if (!branchName.StartsWith("pr/", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            var branch = Repository.Branches[branchName];
            if (branch == null)
            {
                return;
            }

            // Clearing TrackedBranch removes the branch's upstream setting.
            Repository.Branches.Update(branch, b => { b.TrackedBranch = null; });
        }

        /// <summary>
        /// Class-wide NLog logger shared by all instances.
        /// </summary>
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Remove attribute entries from the git-lfs managed git attributes file.
        /// The .gitattributes file will be created if it doesn't exist.
        /// </summary>
        /// <param name="attributeEntries">The attribute entries to remove.</param>
        /// <returns>IObservable that completes when entries has been removed.</returns>
        public IObservable<Unit> RemoveGitLfsAttributes(IEnumerable<GitLfsAttributeEntry> attributeEntries)
        {
            // Groups the entries by attributes file path so each file is read and written once.
            // Concat processes the files one after another, and only completion is reported.
            Ensure.ArgumentNotNull(attributeEntries, "entries");

            return Observable.Defer(() => {
                var tasks = attributeEntries.GroupBy(entry => entry.AttributesFileFullName)
                    .Select(entry => {
                        var file = OperatingSystem.GetFile(entry.Key);
                        var list = entry.ToList();
                        return UpdateGitLfsEntriesInAttributesFile(file, null, list);
                    });

                return tasks.Concat().AsCompletion();
            });
        }

        /// <summary>
        /// Add attribute entries to the git-lfs managed git attributes file.
        /// The .gitattributes file will be created if it doesn't exist.
        /// </summary>
        /// <param name="attributeEntries">The attribute entires to add.</param>
        /// <returns>IObservable that completes when entries has been added.</returns>
        public IObservable<Unit> AddGitLfsAttributes(IEnumerable<GitLfsAttributeEntry> attributeEntries)
        {
            // Uses the same grouping as the removal, but passes each file's entries as additions
            // to be appended.
            Ensure.ArgumentNotNull(attributeEntries, "entries");

            return Observable.Defer(() => {
                var tasks = attributeEntries.GroupBy(entry => entry.AttributesFileFullName)
                    .Select(entry => {
                        var file = OperatingSystem.GetFile(entry.Key);
                        var list = entry.ToList();
                        return UpdateGitLfsEntriesInAttributesFile(file, list, null);
                    });

                return tasks.Concat().AsCompletion();
            });
        }

        /// <summary>
        /// Set the remote upstream to the provided url. If an remote with a
        /// matching name already exists, no operation will take place.
        /// </summary>
        public IObservable<Unit> SetRemoteUpstream(UriString url)
        {
            // The remote name comes from the URL's Owner. If any remote already has that name,
            // ignoring case, nothing changes. Otherwise a remote with that name and url is added,
            // and the Remote object it returns is disposed at once.
            return Observable.Defer(() => {
                var name = new UriString(url).Owner;
                var foundRemote = false;

                foreach (var remote in Repository.Network.Remotes)
                {
                    // The using block disposes each enumerated remote, including the one that
                    // break leaves on.
                    using (remote)
                    {
                        if (String.Equals(remote.Name, name, StringComparison.OrdinalIgnoreCase))
                        {
                            foundRemote = true;
                            break;
                        }
                    }
                }

                if (foundRemote)
                {
                    return Observable.Return(Unit.Default);
                }
                else
                {
                    log.Info(CultureInfo.InvariantCulture, "Setting up remote '{0}' 'with url = {1} for this repo '{2}'", name, url, Repository.Info.Path);
                    using (Repository.Network.Remotes.Add(name, url)) { }
                    return Observable.Return(Unit.Default);
                }
            });
        }

        /// <summary>
        /// Save the provided Git LFS attribute entries to the master managed git attributes file.
        /// Entries already present in the file will not be added, and entries not present in the
        /// file will not be removed. Any entries that mach, but with a different file path location
        /// will be reorganized to the location defined by <see cref="GitLfsAttributeEntry.AttributesFileFullName"/>.
        /// </summary>
        /// <param name="attributeEntries">The attribute entries to set.</param>
        /// <returns>IObservable that completes when all entries have been added.</returns>
        public IObservable<Unit> SaveGitLfsAttributes(IEnumerable<GitLfsAttributeEntry> attributeEntries)
        {
            // Makes each attributes file match attributeEntries by adding entries found only in
            // the new set and removing entries found only in the current set. If file A holds
            // *.psd and *.zip and the new set has *.psd and *.png, then *.png is added, *.zip
            // removed and *.psd untouched. A file that appears only among current entries loses
            // all of them.
            Ensure.ArgumentNotNull(attributeEntries, "entries");

            // Rx ToLookup gathers the loaded current entries into one lookup emitted on
            // completion, so the SelectMany body runs once with all of them.
            return Observable.Defer(() => {
                // Lookup from file path -> list of updated attribute entries located in that file.
                var updatedEntriesByFile = attributeEntries.ToLookup(x => x.AttributesFileFullName);

                // Lookup from file path -> list of current attributes entries loaded from that file.
                return LoadGitLfsAttributeEntries()
                    .ToLookup(x => x.AttributesFileFullName)
                    .SelectMany(currentEntriesByFile => {
                        // List of unique files from either the current entries or the new updated entries.
                        var attributesFiles = updatedEntriesByFile.Select(x => x.Key).Union(currentEntriesByFile.Select(x => x.Key));

                        // Merge subscribes to each file's update as it arrives, and AsCompletion
                        // reports when all are finished.
                        return attributesFiles
                            .ToObservable()
                            .Select(attributesFile => {
                                var file = OperatingSystem.GetFile(attributesFile);
                                var newEntries = updatedEntriesByFile.Contains(attributesFile)
                                    ? updatedEntriesByFile[attributesFile].ToList() : new List<GitLfsAttributeEntry>();
                                var currentEntries = currentEntriesByFile.Contains(attributesFile)
                                    ? currentEntriesByFile[attributesFile].ToList() : new List<GitLfsAttributeEntry>();
                                // Except compares by the entries' own equality and also drops
                                // duplicates within each set.
                                var entriesToAdd = newEntries.Except(currentEntries).ToList();
                                var entriesToRemove = currentEntries.Except(newEntries).ToList();
                                return UpdateGitLfsEntriesInAttributesFile(file, entriesToAdd, entriesToRemove);
                            });
                    })
                    .Merge()
                    .AsCompletion();
            });
        }

        /// <summary>
        /// Abort the in progress merge if any.
        /// </summary>
        /// <returns>IObservable that completes when merge has been aborted.</returns>
        public IObservable<Unit> AbortMerge()
        {
            // Runs "merge --abort" without checking for a merge in progress, unlike
            // AbortRebaseOrMerge, so git's refusal arrives as OnError. Both flags are set either
            // way.
            var args = new CommandArguments();
            args.AddArg("merge");
            args.AddArg("--abort");

            return ExecutePGitCommand(args)
                .Do(_ => { }, ex => { HeadUpdated = true; WorkingDirectoryUpdated = true; }, () => { HeadUpdated = true; WorkingDirectoryUpdated = true; });
        }

        /// <summary>
        /// Add and remove entries from the git attributes file.
        /// </summary>
        /// <param name="file">The git attributes file to update.</param>
        /// <param name="toAdd">The entries to add to the file.</param>
        /// <param name="toRemove">The entries to remove in the file.</param>
        /// <returns>IObservable that completes when file has been updated.</returns>
        IObservable<Unit> UpdateGitLfsEntriesInAttributesFile(IFile file, ICollection<GitLfsAttributeEntry> toAdd, ICollection<GitLfsAttributeEntry> toRemove)
        {
            Ensure.ArgumentNotNull(file, nameof(file));

            return Observable.Defer(() => {
                // With nothing to add or remove, the file is not touched or even created.
                if ((toAdd == null || !toAdd.Any()) && (toRemove == null || !toRemove.Any()))
                {
                    return Observable.Return(Unit.Default);
                }

                var addList = (toAdd ?? Enumerable.Empty<GitLfsAttributeEntry>()).Select(x => x.ToAttributesEntry()).ToList();

                try
                {
                    ICollection<string> linesToWrite;
                    if (!file.Exists)
                    {
                        // A missing file is created empty and receives only the added lines, since
                        // removals have nothing to match.
                        OperatingSystem.CreateFile(file.FullName).Dispose();
                        linesToWrite = addList;
                    }
                    else
                    {
                        var currentLines = file.ReadLines();
                        // A line is dropped only if TryParseMediaEntry turns it into an entry
                        // found in toRemove. Other lines keep their order, and the added lines go
                        // at the end without checking whether they are already present.
                        linesToWrite = currentLines.Where(x => {
                            var entry = TryParseMediaEntry(x, file);
                            return entry == null || toRemove == null || !toRemove.Contains(entry);
                        }).Concat(addList).ToList();
                    }

                    file.WriteAllLines(linesToWrite);
                }
                catch (Exception ex)
                {
                    // Any failure in creating, reading, parsing or writing becomes an IOException
                    // naming the file, with the original as inner exception, delivered as OnError.
                    return Observable.Throw<Unit>(new IOException(string.Concat("Failed saving attributes to '", file.FullName, "'"), ex));
                }

                return Observable.Return(Unit.Default);
            });
        }
    }
}
