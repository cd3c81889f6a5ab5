/*
 * Exposes repository operations as cold observables, mostly by handing a lambda to the repository
 * model's CreateExclusiveConnection or CreateConcurrentConnection and adapting the connection's
 * results into branch models, view models, streams or Unit. Operations that rewrite the working
 * tree, history or repository files, such as checkout, merge, reset, revert, discard and attribute
 * or ignore edits, go through the exclusive connection. Queries, fetches, pushes and branch
 * deletions use the concurrent one. A few paths bypass the connection: Git LFS setup runs the git
 * executable through the process executor, merge state is read straight from MERGE_MSG through the
 * operating system abstraction, and working-directory content is read from disk with a size cap.
 * The class is exported to MEF as one shared instance and holds no mutable state beyond its
 * injected services.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using GitHub.Extensions;
using GitHub.IO;
using GitHub.Models;
using GitHub.Primitives;
using GitHub.RepositoryConnections;
using GitHub.ViewModels;
using LibGit2Sharp;
using NLog;
using ReactiveUI;

namespace GitHub.Helpers
{
    /// <summary>
    /// This is a composite class whose sole responsibility is to lash together our IGitExecutor with a
    /// Git implementation (whether that's command line or who knows what).
    /// </summary>
    [Export(typeof(IGitClient))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class GitClient : IGitClient
    {
        /// <summary>
        /// Class-wide logger, used for progress messages and for warnings when an error is turned
        /// into an empty or default result.
        /// </summary>
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Matches each fragment that Git forbids inside one segment of a ref name: control
        /// characters and space (0x00-0x20), DEL, the characters ~ ^ : ? * [ \ | " &lt; &gt;, the
        /// sequence @{, any run of two or more dots, a leading or trailing dot, and a .lock suffix.
        /// The anchors apply per segment because GetSafeReferenceName runs the regex on each
        /// slash-separated piece separately.
        /// </summary>
        static readonly Regex invalidCharsRegex = new Regex("[\\x00-\\x20\\x7F~^:?*\\[\\\\|\"<>]|@{|\\.\\.+|^\\.|\\.$|\\.lock$", RegexOptions.ECMAScript);
        /// <summary>
        /// Matches any single character outside ASCII letters, digits, underscore, dot and hyphen.
        /// Each match is replaced on its own, so a run of such characters is not collapsed.
        /// </summary>
        static readonly Regex invalidRepositoryCharsRegex = new Regex("[^0-9A-Za-z_\\.\\-]", RegexOptions.ECMAScript);
        readonly IOperatingSystem os;
        readonly IGitProcessExecutor gitShell;
        readonly IUsageTracker usageTracker;
        readonly GitLfsFilter gitLfsFilter;
        /// <summary>
        /// Value is first read inside LoadFilesInWorkingDirectory, so the diff view model factory
        /// is not created until a working-directory listing is actually built.
        /// </summary>
        readonly Lazy<IDiffViewModelFactory> lazydiffViewModelFactory;

        [ImportingConstructor]
        public GitClient(
            IGitProcessExecutor gitShell,
            IOperatingSystem os,
            IUsageTracker usageTracker,
            Lazy<IDiffViewModelFactory> lazydiffViewModelFactory,
            GitLfsFilter gitLfsFilter)
        {
            // All dependencies are checked up front, so a bad composition fails when the part is
            // created rather than on the first Git operation.
            Ensure.ArgumentNotNull(gitShell, nameof(gitShell));
            Ensure.ArgumentNotNull(os, nameof(os));
            Ensure.ArgumentNotNull(usageTracker, nameof(usageTracker));
            Ensure.ArgumentNotNull(lazydiffViewModelFactory, "diffViewModelFactory");
            Ensure.ArgumentNotNull(gitLfsFilter, "GitLfsFilter");

            this.gitShell = gitShell;
            this.os = os;
            this.usageTracker = usageTracker;
            this.lazydiffViewModelFactory = lazydiffViewModelFactory;
            this.gitLfsFilter = gitLfsFilter;
        }

        /// <summary>
        ///  Sets up the git config so that Smudge and Clean filters are installed globally
        /// </summary>
        public IObservable<Unit> SetUpGlobalGitLfsFilters()
        {
            // Deferred, so the filter registration and the git lfs install --force command run on
            // each subscription rather than when this method is called. Nothing runs if the result
            // is never subscribed.
            return Observable.Defer(() =>
            {
                var ca = new CommandArguments();
                ca.AddArg("lfs");
                ca.AddArg("install");
                ca.AddArg("--force");

                log.Info("Installing git lfs filters");
                // The LFS filter is registered with LibGit2Sharp's process-wide GlobalSettings
                // before the command-line install runs. AsCompletion reduces the executor's output
                // to a Unit sequence.
                GlobalSettings.RegisterFilter(gitLfsFilter);
                return gitShell.Execute(ca.ToString(), true).AsCompletion();
            });
        }

        /// <summary>
        /// Checks out an existing branch, or creates it first when IsToBeCreated is set, then maps
        /// the checked-out branch back to an IOldBranchModel bound to repo.
        /// </summary>
        public IObservable<IOldBranchModel> CheckoutBranch(IRepositoryViewModel repo, IOldBranchModel branch)
        {
            Ensure.ArgumentNotNull(repo, nameof(repo));
            Ensure.ArgumentNotNull(branch, nameof(branch));

            return Observable.Defer(() =>
            {
                // This check sits inside Defer, so a blank canonical name arrives as OnError on
                // subscription. A null repo or branch, by contrast, throws from the call itself.
                if (String.IsNullOrWhiteSpace(branch.CanonicalName))
                {
                    throw new InvalidOperationException("Branch canonical name can't be null");
                }
                // Turns full ref names into short names: refs/heads/feature becomes feature, and
                // refs/remotes/origin/feature becomes origin/feature. Replace removes every
                // occurrence, not only a leading prefix. A branch with no remote ref passes a null
                // remoteName.
                var treeish = branch.CanonicalName.Replace("refs/heads/", String.Empty);
                var remoteName = branch.RemoteCanonicalName != null ? branch.RemoteCanonicalName.Replace("refs/remotes/", String.Empty) : null;

                return repo.Model.CreateExclusiveConnection(conn =>
                {
                    // The checkout is wrapped in a function so that, for a new branch, it is built
                    // and started only after CreateBranch completes on the same exclusive
                    // connection.
                    Func<IObservable<IOldBranchModel>> fn = () => conn.CheckoutTreeish(treeish, branch.Name, remoteName)
                        .Select(checkedOutBranch => checkedOutBranch.ToBranchModel(repo));
                    return branch.IsToBeCreated
                        ? conn.CreateBranch(branch.Name, null).ContinueAfter(fn)
                        : fn();
                });
            });
        }

        /// <summary>
        /// Checks out a local branch by name. There is no ref trimming, creation step or model
        /// mapping, and the LibGit2Sharp Branch is returned as is.
        /// </summary>
        public IObservable<Branch> CheckoutBranch(IRepositoryModel repo, string branch)
        {
            Ensure.ArgumentNotNull(repo, nameof(repo));
            Ensure.ArgumentNotNull(branch, nameof(branch));

            return repo.CreateExclusiveConnection(conn => conn.CheckoutBranch(branch));
        }

        /// <summary>
        /// Passes a raw commit SHA as the treeish, with no branch name or remote, and returns the
        /// resulting Head.
        /// </summary>
        public IObservable<Head> CheckoutCommit(IRepositoryModel repo, string commitSha)
        {
            Ensure.ArgumentNotNull(repo, nameof(repo));
            Ensure.ArgumentNotNull(commitSha, nameof(commitSha));

            return repo.CreateExclusiveConnection(conn => conn.CheckoutTreeish(commitSha));
        }

        /// <summary>
        /// Example: the connection yields main, null, a, b, c; DefaultBranch is main and
        /// maxBranches is 2; the result is [a, b]. Nulls and the default branch are removed before
        /// Take counts, so they never use up a slot.
        /// </summary>
        public IObservable<IReadOnlyList<string>> GetRecentBranchNames(IRepositoryModel repository, int maxBranches)
        {
            return repository.CreateConcurrentConnection(conn => conn.GetRecentBranchNames())
                .WhereNotNull()
                .Where(name => name != repository.DefaultBranch)
                .Take(maxBranches)
                .ToReadOnlyList()
                .Catch<IReadOnlyList<string>, Exception>(ex =>
                {
                    // Any failure is logged and replaced by an empty sequence. Subscribers then
                    // see completion with no list at all, rather than an error or an empty list.
                    log.Warn("Couldn't fetch recent branch names", ex);
                    return Observable.Empty<IReadOnlyList<string>>();
                });
        }

        public IObservable<IOldBranchModel> CreateBranch(IRepositoryViewModel repo, string name, string basedOnBranch = null)
        {
            Ensure.ArgumentNotNull(repo, nameof(repo));
            Ensure.ArgumentNotNullOrEmptyString(name, nameof(name));
            // Validation is synchronous, so a null, empty or space-containing name throws from the
            // call itself. Only the literal space character is checked here; tabs and other
            // characters are not.
            if (name.Contains(' '))
            {
                throw new ArgumentException("Branch names cannot contain spaces", nameof(name));
            }

            return repo.Model.CreateConcurrentConnection(conn =>
            {
                // Logs the .git path, the new name and the base. A null basedOnBranch is passed to
                // the connection unchanged.
                log.Info("Creating branch: {0}/{1} from {2}", repo.Model.LocalDotGitPath, name, basedOnBranch);
                return conn.CreateBranch(name, basedOnBranch).Select(x => x.ToBranchModel(repo));
            });
        }

        public IObservable<RepositorySettings> GetRepositorySettings(IRepositoryModel repository)
        {
            return repository.CreateConcurrentConnection(conn =>
            {
                log.Info("Grabbing Repo Settings");
                return conn.ReadRepositorySettings();
            });
        }

        public IObservable<IReadOnlyList<IOldBranchModel>> LoadBranchesForRepo(IRepositoryViewModel repo)
        {
            return repo.Model.CreateConcurrentConnection(conn => conn.GetBranches().Select(x => x.ToBranchModels(repo)));
        }

        public IObservable<IBranchModel> GetBranch(IRepositoryModel repo, string remoteName, string branchName)
        {
            return repo.CreateConcurrentConnection(conn => conn.GetBranch(remoteName, branchName, repo.DefaultBranch));
        }

        public IObservable<IReadOnlyList<IBranchModel>> LoadBranchesForRepo(IRepositoryModel repo)
        {
            // Each BranchModel is given the upstream remote name and a default-branch flag. The
            // flag uses a case-sensitive ordinal comparison of FriendlyName with DefaultBranch, so
            // main and Main count as different branches.
            return repo.CreateConcurrentConnection(conn => conn.GetBranches()
                .Select(branches => branches.Select(b => new BranchModel(b, repo.UpstreamRemoteName, String.Equals(repo.DefaultBranch, b.FriendlyName, StringComparison.Ordinal))).ToList()));
        }

        /// <summary>
        /// Returns file content with LFS pointers expanded. It chooses among three sources: the
        /// given commit; HEAD, when no commit is given and the file is absent from disk; or the
        /// working-directory file. Example: with a null commit and a deleted tracked file, the HEAD
        /// pointer blob is read and SmudgePointerFile turns it into content.
        /// </summary>
        public IObservable<Stream> LoadContentForGitLfsFile(IRepositoryModel repository, ICommitIdentity commit, string fileRelativePath, int maximumSize)
        {
            Ensure.ArgumentNotNull(repository, nameof(repository));
            Ensure.ArgumentNotNull(fileRelativePath, nameof(fileRelativePath));

            return repository.CreateConcurrentConnection(conn =>
            {
                string repositoryPath = repository.LocalWorkingDirectory;

                if (commit != null)
                {
                    // Content read from Git history is a pointer file, so it is smudged using the
                    // relative path and the working directory path.
                    return conn.LoadContentForFile(commit.Sha, fileRelativePath, maximumSize)
                        .Select(pointerFile => gitLfsFilter.SmudgePointerFile(fileRelativePath, repositoryPath, pointerFile));
                }

                // With no commit, the disk check picks the source. GetFileFromWorkingDirectory
                // checks existence again and also enforces maximumSize.
                var file = Path.Combine(repositoryPath, fileRelativePath);
                if (!os.GetFile(file).Exists)
                {
                    return conn.LoadContentForFile("HEAD", fileRelativePath, maximumSize)
                        .Select(pointerFile => gitLfsFilter.SmudgePointerFile(fileRelativePath, repositoryPath, pointerFile));
                }

                // An existing working-directory file is returned as read, without smudging,
                // subject to the size limit.
                return GetFileFromWorkingDirectory(repository.LocalWorkingDirectory, fileRelativePath, maximumSize);
            });
        }

        /// <summary>
        /// Unlike the LFS variant, this never smudges content. A request without a commit prefers
        /// the working directory and falls back to HEAD.
        /// </summary>
        public IObservable<Stream> LoadContentForFile(IRepositoryModel repository, ICommitIdentity commit, string fileRelativePath, int maximumSize)
        {
            Ensure.ArgumentNotNull(repository, nameof(repository));
            Ensure.ArgumentNotNull(fileRelativePath, nameof(fileRelativePath));

            return repository.CreateConcurrentConnection(conn =>
            {
                // If we don't have a commit SHA (i.e. we're diffing against the index), look for the file
                // on disk first - that will be (one of) the left / right side of the diff, and the git 
                // version will be the other side
                if (commit == null)
                {
                    // Only FileNotFoundException triggers the HEAD fallback. A
                    // FileTooLargeException from an oversized working file still reaches the
                    // subscriber as an error.
                    return GetFileFromWorkingDirectory(repository.LocalWorkingDirectory, fileRelativePath, maximumSize)
                        .Catch<Stream, FileNotFoundException>(ex => conn.LoadContentForFile("HEAD", fileRelativePath, maximumSize));
                }

                // With a commit, the blob at that SHA is read, and maximumSize is forwarded to the
                // connection.
                return conn.LoadContentForFile(commit.Sha, fileRelativePath, maximumSize);
            });
        }

        public IObservable<List<IUncommittedFileViewModel>> LoadFilesInWorkingDirectory(IRepositoryModel repository)
        {
            Ensure.ArgumentNotNull(repository, nameof(repository));

            return repository.CreateConcurrentConnection((conn) =>
            {
                // Status entries become uncommitted files, and each is wrapped in a view model in
                // parallel. The OrderBy after the parallel step fixes the final order
                // case-insensitively by relative path, for example a.txt, B.txt, c.txt, instead of
                // the ordinal order B.txt, a.txt, c.txt. The order never depends on thread
                // scheduling.
                return conn.GitStatus()
                    .GetFileFromStatus(repository)
                    .Select(files =>
                    {
                        return files.AsParallel()
                                      .Select(x => new UncommittedFileViewModel(repository, x, lazydiffViewModelFactory.Value))
                                      .OrderBy(x => x.RelativePath, StringComparer.OrdinalIgnoreCase)
                                      .ToList<IUncommittedFileViewModel>();
                    });
            });
        }

        /// <summary>
        /// Sets the git attributes file (overwriting existing attributes!)
        /// </summary>
        public IObservable<Unit> SaveGitAttributesFile(IRepositoryModel repo, string gitAttributes)
        {
            Ensure.ArgumentNotNull(repo, nameof(repo));

            // Replaces the whole attributes file with gitAttributes rather than merging entries,
            // on the exclusive connection.
            return repo.CreateExclusiveConnection((conn) => conn.SaveGitAttributesFile(gitAttributes));
        }

        public IObservable<Unit> SaveOriginUrl(IRepositoryModel repo, UriString originUri)
        {
            Ensure.ArgumentNotNull(repo, nameof(repo));

            // UriString is cast explicitly to string for the connection, and the connection's
            // result is reduced to a completion.
            return repo.CreateExclusiveConnection(conn => conn.SaveOriginUrl((string)originUri).AsCompletion());
        }

        /// <summary>
        /// Sets the .gitignore file (overwriting if it exists!)
        /// </summary>
        public IObservable<Unit> SaveGitIgnoreFile(IRepositoryModel repo, string ignoreFileContents)
        {
            Ensure.ArgumentNotNull(repo, nameof(repo));

            // As with the attributes file, the whole ignore file is replaced with the given
            // contents.
            return repo.CreateExclusiveConnection((conn) => conn.SaveGitIgnoreFile(ignoreFileContents));
        }

        /// <summary>
        /// Deletes a remote branch named by string. The overload below takes a tracking branch and
        /// leaves finding the remote to the connection.
        /// </summary>
        public IObservable<Unit> DeleteBranchFromRemote(IRepositoryModel repo, string remoteBranchName)
        {
            Ensure.ArgumentNotNull(repo, nameof(repo));
            Ensure.ArgumentNotNull(remoteBranchName, nameof(remoteBranchName));

            return repo.CreateConcurrentConnection((conn) => conn.DeleteBranchFromRemote(remoteBranchName));
        }

        public IObservable<Unit> DeleteBranchFromRemote(IRepositoryModel repo, ITrackingBranch trackedBranch)
        {
            Ensure.ArgumentNotNull(repo, nameof(repo));
            Ensure.ArgumentNotNull(trackedBranch, nameof(trackedBranch));

            return repo.CreateConcurrentConnection((conn) => conn.DeleteBranchFromRemote(trackedBranch));
        }

        public IObservable<Unit> PruneRemote(IRepositoryModel repository, string remoteName)
        {
            Ensure.ArgumentNotNull(remoteName, nameof(remoteName));

            return repository.CreateConcurrentConnection((conn) => conn.PruneRemote(remoteName));
        }

        public IObservable<Unit> DiscardChanges(IRepositoryModel repository, UncommittedFile file)
        {
            // Single-file shortcut that wraps the file in a one-element list, so both overloads
            // share one exclusive connection and one usage count.
            return DiscardChanges(repository, new List<UncommittedFile>() { file });
        }

        public IObservable<Unit> DiscardChanges(IRepositoryModel repository, IEnumerable<UncommittedFile> files)
        {
            Ensure.ArgumentNotNull(repository, nameof(repository));
            Ensure.ArgumentNotNull(files, nameof(files));

            // Select makes one discard observable per file, and Concat subscribes to them one at a
            // time in the given order, so an error stops the files after it. AsCompletion comes
            // before Do, so the usage counter reacts to the batch's completion value, not to each
            // file.
            return repository.CreateExclusiveConnection((conn) => files.ToObservable().Select(conn.DiscardChanges).Concat()).AsCompletion()
                .Do(_ => usageTracker.IncrementDiscardChangesCount());
        }

        public IObservable<Unit> DeleteBranch(IRepositoryModel repo, string branchName)
        {
            Ensure.ArgumentNotNull(branchName, nameof(branchName));

            return repo.CreateConcurrentConnection((conn) => conn.DeleteBranch(branchName));
        }

        public IObservable<IReadOnlyList<CommittedFile>> LoadFiles(ICommitModel commit, IRepositoryModel repository)
        {
            Ensure.ArgumentNotNull(commit, nameof(commit));

            return repository.CreateConcurrentConnection((conn) => conn.GetCommittedFiles(commit, repository));
        }

        /// <summary>
        /// Returns diff lines for a committed file. A CommittedFile with no CommitIdentity yields a
        /// null SHA, the same request the uncommitted overload makes.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Automatically disposed when the observable completes.")]
        public IObservable<IReadOnlyList<string>> LoadDiffLinesForFile(CommittedFile file)
        {
            Ensure.ArgumentNotNull(file, nameof(file));
            return ExecuteDiffCommandInternal(file.Repository, file.CommitIdentity?.Sha, file.RelativeFilePath);
        }

        public IObservable<IReadOnlyList<string>> LoadDiffLinesForFile(UncommittedFile uncommittedFile)
        {
            Ensure.ArgumentNotNull(uncommittedFile, nameof(uncommittedFile));

            // Always passes a null SHA. The connection's GenerateDiffForFile decides what a null
            // SHA is compared against.
            return ExecuteDiffCommandInternal(uncommittedFile.Repository, null, uncommittedFile.RelativeFilePath);
        }

        public IObservable<Unit> MergeBranch(IRepositoryModel repo, IOldBranchModel mergeBase)
        {
            Ensure.ArgumentNotNull(mergeBase, nameof(mergeBase));

            // Only the branch's short Name is passed to the merge, not its canonical ref.
            return repo.CreateExclusiveConnection(conn => conn.MergeBranch(mergeBase.Name));
        }

        public IObservable<Unit> ResetHard(IRepositoryModel repository, ICommitIdentity commit)
        {
            Ensure.ArgumentNotNull(commit, nameof(commit));

            return repository.CreateExclusiveConnection(conn =>
            {
                // The SHA check is inside the connection callback, so a null Sha arrives as an
                // error from the returned observable, while a null commit throws at once. Errors
                // from the reset are not caught here.
                if (commit.Sha == null)
                {
                    throw new InvalidOperationException("Commit SHA can't be null");
                }
                return conn.ResetHard(commit.Sha);
            });
        }

        public IObservable<Unit> ResetToCommit(IRepositoryModel repository, ICommitIdentity commit, bool useParent)
        {
            Ensure.ArgumentNotNull(commit, nameof(commit));

            return repository.CreateExclusiveConnection(conn =>
            {
                if (commit.Sha == null)
                {
                    throw new InvalidOperationException("Commit SHA can't be null");
                }
                return conn.ResetToCommit(commit.Sha, useParent);
            })
            .Catch<Unit, Exception>(ex =>
            {
                // Any failure is logged and shown to the user as ResetToCommitFailed with the SHA.
                // Whatever that display emits is mapped to Unit, so the caller receives values,
                // not an error, and cannot tell failure from success from the sequence alone.
                log.Warn("Failed to reset to commit", ex);

                return ex
                    .ShowUserErrorMessage(ErrorType.ResetToCommitFailed, commit.Sha)
                    .Select(x => Unit.Default);
            });
        }

        public IObservable<Unit> RevertCommit(IRepositoryModel repo, ICommitIdentity commit)
        {
            Ensure.ArgumentNotNull(commit, nameof(commit));

            return repo.CreateExclusiveConnection(conn =>
            {
                if (commit.Sha == null)
                {
                    throw new InvalidOperationException("Commit SHA can't be null");
                }
                // Errors from the revert reach the subscriber unchanged, unlike ResetToCommit.
                return conn.RevertCommit(commit.Sha);
            });
        }

        /// <summary>
        /// Shared by both LoadDiffLinesForFile overloads. relativePath must be non-empty, while sha
        /// may be null.
        /// </summary>
        static IObservable<IReadOnlyList<string>> ExecuteDiffCommandInternal(IRepositoryModel repository, string sha, string relativePath)
        {
            Ensure.ArgumentNotNull(repository, nameof(repository));
            Ensure.ArgumentNotNullOrEmptyString(relativePath, nameof(relativePath));

            return repository.CreateConcurrentConnection(conn => conn.GenerateDiffForFile(sha, relativePath));
        }

        public IObservable<string> GetRemoteCanonicalName(IOldBranchModel branch)
        {
            Ensure.ArgumentNotNull(branch, nameof(branch));

            // Uses the connection of branch.Repository, the branch's own repository. The
            // empty-name check inside the callback surfaces as an observable error rather than a
            // thrown exception.
            return branch.Repository.CreateConcurrentConnection(conn =>
            {
                if (String.IsNullOrEmpty(branch.CanonicalName))
                {
                    throw new InvalidOperationException("Branch canonical name can't be null");
                }
                return conn.GetRemoteCanonicalName(branch.CanonicalName);
            });
        }

        public IObservable<Unit> AddIgnore(IRepositoryModel repository, string ignoreSpec)
        {
            // Both ignore operations check the spec synchronously and then run on the exclusive
            // connection.
            Ensure.ArgumentNotNullOrEmptyString(ignoreSpec, nameof(ignoreSpec));
            return repository.CreateExclusiveConnection(conn => conn.AddIgnore(ignoreSpec));
        }

        public IObservable<Unit> RemoveIgnore(IRepositoryModel repository, string ignoreSpec)
        {
            Ensure.ArgumentNotNullOrEmptyString(ignoreSpec, nameof(ignoreSpec));
            return repository.CreateExclusiveConnection(conn => conn.RemoveIgnore(ignoreSpec));
        }

        public IObservable<Unit> UpdateSubmodules(IRepositoryModel repositoryModel)
        {
            return repositoryModel.CreateExclusiveConnection(conn => conn.UpdateSubmodules());
        }

        public IObservable<string> GetMergeMessage(IRepositoryModel repo)
        {
            Ensure.ArgumentNotNull(repo, nameof(repo));

            // MERGE_MSG in the .git directory holds the prepared message of an unfinished merge. A
            // null dot-git path, a missing file or any read error all reach the Catch below, so
            // the result is String.Empty rather than an error.
            return Observable.Defer(() =>
            {
                if (repo.LocalDotGitPath == null)
                {
                    throw new InvalidOperationException("Repository dot git path can't be null");
                }
                var path = Path.Combine(repo.LocalDotGitPath, "MERGE_MSG");
                // The read runs on subscription and, because of SubscribeOn, on the task pool
                // rather than on the caller's thread.
                return Observable.Return(os.GetFile(path).ReadAllText());
            }).Catch<string, Exception>(_ => Observable.Return(String.Empty))
              .SubscribeOn(RxApp.TaskpoolScheduler);
        }

        public IObservable<bool> IsMerging(IRepositoryModel repo)
        {
            Ensure.ArgumentNotNull(repo, nameof(repo));

            return Observable.Defer(() =>
            {
                // Treats the presence of MERGE_MSG as the sign of a merge in progress. There is no
                // Catch here, so errors reach the subscriber, unlike GetMergeMessage.
                var path = Path.Combine(repo.LocalDotGitPath, "MERGE_MSG");
                return Observable.Return(os.FileExists(path));
            }).SubscribeOn(RxApp.TaskpoolScheduler);
        }

        /// <summary>
        /// Sanitizes a reference name to conform with Git normalization rules.
        /// https://www.kernel.org/pub/software/scm/git/docs/git-check-ref-format.html
        /// </summary>
        /// <param name="refName">Name of the reference.</param>
        public static string GetSafeReferenceName(string refName)
        {
            Ensure.ArgumentNotNull(refName, nameof(refName));

            // Example: "-..x/my branch.lock" splits into "-..x" and "my branch.lock". The dot run
            // gives "--x", and the space and the .lock suffix give "my-branch-". Joined, this is
            // "--x/my-branch-", and TrimStart leaves "x/my-branch-". Empty segments are dropped
            // first, so a//b becomes a/b. Only hyphens at the very start are trimmed, so a later
            // segment like .hidden keeps its leading hyphen, and trailing hyphens stay.
            return String.Join("/", refName
                .Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => invalidCharsRegex.Replace(x, "-")))
                .TrimStart('-');
        }

        public static string GetSafeRepositoryName(string name)
        {
            Ensure.ArgumentNotNull(name, "refName");

            // Example: "my repo!.git" becomes "my-repo-.git". Dots and hyphens survive, and every
            // other character outside the ASCII set is replaced one for one, including non-ASCII
            // letters.
            return invalidRepositoryCharsRegex.Replace(name, "-");
        }

        public IObservable<Unit> FixUpBadProxyConfig(IRepositoryModel repository)
        {
            return repository.CreateExclusiveConnection(conn => conn.FixUpBadProxyConfig());
        }

        public IObservable<string> GetRemoteOriginUrl(IRepositoryModel repository)
        {
            return repository.CreateConcurrentConnection(conn => conn.GetRemoteOriginUrl());
        }

        public IObservable<Unit> SetRemoteOriginUrl(IRepositoryModel repository, UriString cloneUrl)
        {
            Ensure.ArgumentNotNull(cloneUrl, nameof(cloneUrl));
            return repository.CreateExclusiveConnection(conn => conn.SetRemoteOriginUrl(cloneUrl));
        }

        public IObservable<IDictionary<string, UriString>> GetRemotes(IRepositoryModel repository)
        {
            return repository.CreateConcurrentConnection(conn => conn.GetRemotesSafe());
        }

        public IObservable<Exception> CheckForCorruption(IRepositoryModel repository)
        {
            // Turns reading the origin URL into an exception-or-null value. Success gives null,
            // and a MissingRepositoryException is emitted as the value. A LibGit2SharpException is
            // emitted only when IsGitIndexError holds for it and otherwise becomes null. Any other
            // exception type still errors the sequence.
            return repository.CreateConcurrentConnection(conn => conn.GetRemoteOriginUrl())
                .Do(remoteOriginUrl => log.Debug(CultureInfo.InvariantCulture, "Checking remote origin: {0}", remoteOriginUrl))
                .Select(_ => (Exception)null)
                .Catch<Exception, MissingRepositoryException>(Observable.Return)
                .Catch<Exception, LibGit2SharpException>(ex => Observable.Return(ex.IsGitIndexError() ? ex : null));
        }

        public IObservable<bool> MergeStatus(IRepositoryModel repository, string baseBranch, string compareBranch)
        {
            return repository.CreateConcurrentConnection(conn => conn.MergeStatus(baseBranch, compareBranch));
        }

        public IObservable<bool> IsGitLfsEnabled(IRepositoryModel repository)
        {
            return repository.CreateConcurrentConnection(conn => conn.IsGitLfsEnabled());
        }

        public IObservable<GitLfsAttributeEntry> LoadGitLfsAttributeEntries(IRepositoryModel repository)
        {
            return repository.CreateConcurrentConnection(conn => conn.LoadGitLfsAttributeEntries());
        }

        public IObservable<Unit> RemoveGitLfsAttributes(IRepositoryModel repository, IEnumerable<GitLfsAttributeEntry> entries)
        {
            return repository.CreateExclusiveConnection(conn => conn.RemoveGitLfsAttributes(entries));
        }

        public IObservable<Unit> AddGitLfsAttributes(IRepositoryModel repository, IEnumerable<GitLfsAttributeEntry> entries)
        {
            return repository.CreateExclusiveConnection(conn => conn.AddGitLfsAttributes(entries));
        }

        public IObservable<Unit> SaveGitLfsAttributes(IRepositoryModel repository, IEnumerable<GitLfsAttributeEntry> entries)
        {
            return repository.CreateExclusiveConnection(conn => conn.SaveGitLfsAttributes(entries));
        }

        /// <summary>
        /// Fetches (if necessary) from remote and then performs a --ff-only merge
        /// This should be called off the main thread since it calls `git fetch` which can take a while
        /// when on a slow network connection
        /// </summary>
        /// <param name="repository">The git repository</param>
        public IObservable<Unit> FetchAndFastForward(IRepositoryModel repository)
        {
            // Uses the model's upstream remote name, and Benchmark tags its log entry with
            // NameWithOwner.
            return repository.CreateConcurrentConnection(conn => conn.FetchAndFastForward(repository.UpstreamRemoteName))
                .Benchmark(log, "fetch and fast forward {0}", repository.NameWithOwner);
        }

        /// <summary>
        /// Fetches (if necessary) from remote 
        /// This should be called off the main thread since it calls `git fetch` which can take a while
        /// when on a slow network connection
        /// </summary>
        /// <param name="repo">The git repository</param>
        public IObservable<Unit> Fetch(IRepositoryModel repo)
        {
            return repo.CreateConcurrentConnection(conn => conn.Fetch());
        }

        public IObservable<Unit> Fetch(IRepositoryModel repo, bool prune, params string[] refspecs)
        {
            Ensure.ArgumentNotNull(repo, nameof(repo));
            // The prune flag and refspecs pass straight through. When the caller gives no
            // refspecs, the params array is empty, not null.
            return repo.CreateConcurrentConnection(conn => conn.Fetch(prune, refspecs));
        }

        public IObservable<ProgressResult> PullCurrentBranch(IRepositoryModel repository, PullStrategy pullStrategy)
        {
            return repository.CreateExclusiveConnection(conn =>
            {
                // A pull updates the working tree, so it uses the exclusive connection. The log
                // label is built from OwnerWithSlash and Name, and progress results pass through
                // unchanged.
                log.Info(CultureInfo.InvariantCulture, "Pulling (regular merge) '{0}'", repository.OwnerWithSlash + repository.Name);
                return conn.PullCurrentBranch(pullStrategy);
            });
        }

        public IObservable<Unit> PushBranchToRemote(IRepositoryModel repository, IBranchModel branch)
        {
            Ensure.ArgumentNotNull(branch, nameof(branch));
            // The branch lookup runs first, and the push happens inside SelectMany for each branch
            // it yields. A lookup that emits nothing pushes nothing, and a lookup error skips the
            // push. The looked-up value itself is unused; the push takes branch.Name.
            return repository.CreateConcurrentConnection(conn =>
                conn.GetBranch(branch.RemoteName, branch.Name, repository.DefaultBranch)
                    .SelectMany(b =>
                    {
                        log.Info(CultureInfo.InvariantCulture, "Pushing {0}", repository.NameWithOwner);
                        return conn.PushBranchToRemote(branch.Name);
                    }).AsCompletion()
            );
        }

        public IObservable<Unit> PushBranchToRemote(IRepositoryModel repository, string branchName)
        {
            Ensure.ArgumentNotNull(branchName, nameof(branchName));
            return repository.CreateConcurrentConnection(conn =>
            {
                log.Info(CultureInfo.InvariantCulture, "Pushing {0}", repository.NameWithOwner);
                // Pushes by name with no preceding lookup, logging and completing the same way as
                // the overload above.
                return conn.PushBranchToRemote(branchName).AsCompletion();
            });
        }

        IObservable<Stream> GetFileFromWorkingDirectory(string repositoryPath, string fileRelativePath, int maximumSize)
        {
            // Deferred, so the existence and size checks run on subscription. Problems are
            // returned through Observable.Throw rather than thrown, which lets callers Catch them,
            // as LoadContentForFile does with FileNotFoundException.
            return Observable.Defer(() =>
            {
                var file = Path.Combine(repositoryPath, fileRelativePath);
                var fileInfo = os.GetFile(file);
                if (fileInfo == null || !fileInfo.Exists)
                {
                    return Observable.Throw<Stream>(new FileNotFoundException("Can't find file in working directory: " + fileRelativePath));
                }

                // Equal size is allowed. With maximumSize 1048576, a file of exactly 1048576 bytes
                // is read, while one of 1048577 bytes fails with FileTooLargeException.
                if (fileInfo.Length > maximumSize)
                {
                    return Observable.Throw<Stream>(new FileTooLargeException(fileInfo, maximumSize));
                }

                // The whole file is read into memory, and the MemoryStream goes to the subscriber,
                // which then owns it.
                return Observable.Return(new MemoryStream(fileInfo.ReadAllBytes()));
            });
        }

        public IObservable<ITrackingBranch> GetTrackingBranch(IRepositoryModel repository, IBranchModel branch)
        {
            // Resolves the branch by its remote name, its name and the repository's default
            // branch, then projects the TrackedBranch of the result.
            return repository.CreateConcurrentConnection(conn => conn
                .GetBranch(branch.RemoteName, branch.Name, repository.DefaultBranch)
                .Select(b => b.TrackedBranch));
        }
    }
}
