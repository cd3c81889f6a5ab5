/*
 * Runs Git operations for the app's repository models behind IGitClient. It uses LibGit2Sharp for
 * reads and ref changes, and command-line git through GitShell for checkout, merge, reset, push,
 * status and diffs. Most methods check their arguments first and then return an observable. Work
 * that changes a repository is queued on the shared keyed queue under that repository's .git path,
 * while head, branch and commit loads run straight on the ReactiveUI task pool. Process commands
 * go through ExecutePGitCommand or a direct GitShell call, and their text output is split into
 * status entries, diff-tree entries or diff lines that extension helpers turn into models or diff
 * XAML. Defining CODE_ANALYSIS keeps the SuppressMessage attributes, which are conditional on that
 * symbol, in the compiled assembly.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Security;
using System.Text;
using GitHub.Extensions;
using GitHub.IO;
using GitHub.Models;
using GitHub.PortableGit.Helpers;
using GitHub.ViewModels;
using LibGit2Sharp;
using NLog;
using ReactiveUI;
using File = System.IO.File;

namespace GitHub.Helpers
{
    /// <summary>
    /// MEF exports this class as the IGitClient implementation, and the constructor marked
    /// ImportingConstructor receives its dependencies.
    /// </summary>
    [Export(typeof(IGitClient))]
    public class Git : IGitClient
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Serializes operations per key. Every repository operation here uses the repository's
        /// LocalDotGitPath as its key, except file diffs, which use their own per-file key.
        /// </summary>
        readonly IKeyedOperationQueue queue;
        /// <summary>
        /// Opens or initializes LibGit2Sharp repositories from a .git path. Each caller disposes
        /// the repository it gets before its queued work returns.
        /// </summary>
        readonly IRepositoryFactory repositoryFactory;
        /// <summary>
        /// Used only by AbortRebaseOrMerge to probe the .git folder for rebase or merge state.
        /// </summary>
        readonly IOperatingSystem os;
        readonly IAppEmbeddedResources embeddedResources;
        
        /// <summary>
        /// Computed once, when the type is first used, by scanning the installed fonts. It holds
        /// "Courier New" when Consolas is missing and null otherwise; LoadDiffForFile substitutes
        /// it into the diff XAML only when it is non-null.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate", Justification = "Not sure why Code Analysis thinks this is a constant value of 'Courier New'")]
        static readonly string fixedWidthFallbackFont = GetFallBackFont();

        [ImportingConstructor]
        public Git(
            IGitProcessExecutor portableGitManager,
            IKeyedOperationQueue queue,
            IGitRemoteClient remote,
            IRepositoryFactory repositoryFactory,
            IOperatingSystem os,  
            IAppEmbeddedResources embeddedResources
        )
        {
            // All six dependencies are required; a null one throws before any field is set. The
            // portableGitManager argument becomes GitShell, and remote becomes Remote.
            Ensure.ArgumentNotNull(portableGitManager, "portableGitManager");
            Ensure.ArgumentNotNull(queue, "queue");
            Ensure.ArgumentNotNull(remote, "remote");
            Ensure.ArgumentNotNull(repositoryFactory, "repositoryFactory");
            Ensure.ArgumentNotNull(os, "os");
            Ensure.ArgumentNotNull(embeddedResources, "embeddedResources");

            GitShell = portableGitManager;
            this.queue = queue;
            Remote = remote;
            this.repositoryFactory = repositoryFactory;
            this.os = os;
            this.embeddedResources = embeddedResources;
        }

        /// <summary>
        /// Looks for Consolas and Segoe UI among the installed font families. The result only ever
        /// reflects Consolas: a missing Segoe UI is logged but still yields null, leaving the UI
        /// font to the OS.
        /// </summary>
        static string GetFallBackFont()
        {
            const string defaultFixedWidthFont = "Consolas";
            const string defaultFont = "Segoe UI";

            bool foundFixedWidth = false;
            bool foundFont = false;
            // InstalledFontCollection holds native font resources, so it is disposed as soon as
            // the scan ends.
            using (var installedFonts = new InstalledFontCollection())
            {
                foreach (var font in installedFonts.Families)
                {
                    switch (font.Name)
                    {
                        case defaultFixedWidthFont:
                            foundFixedWidth = true;
                            break;
                        case defaultFont:
                            foundFont = true;
                            break;
                    }

                    // Stops scanning as soon as both fonts are found, so a machine with many fonts
                    // does not walk the whole list.
                    if (foundFixedWidth && foundFont)
                    {
                        break;
                    }
                }
            }

            if (!foundFixedWidth)
            {
                log.Info("Consolas not found, falling back to Courier New");
                return "Courier New";
            }

            if (!foundFont)
            {
                log.Info("Segoe UI not installed, letting OS fall back for UI font");
            }

            // Null tells LoadDiffForFile to leave "Consolas" in the template untouched.
            return null;
        }

        /// <summary>
        /// The Git Shell interface allows us to perform arbitrary git commands
        /// not exposed by libgit2/LibGit2Sharp. In a vacuum the command line git
        /// client should not be used when libgit2 provides all the functionality,
        /// but when you're shoehorningin features, it can be invaluable.
        /// </summary>
        public IGitProcessExecutor GitShell { get; private set; }

        /// <summary>
        /// Held for callers that reach remote operations through IGitClient; no method in this
        /// class calls it.
        /// </summary>
        public IGitRemoteClient Remote { get; private set; }

        /// <summary>
        /// Aborts a rebase or merge operation
        /// </summary>
        /// <param name="repo">The repo you want to abort the rebase or merge for</param>
        public IObservable<Unit> AbortRebaseOrMerge(IRepositoryModel repo)
        {
            Ensure.ArgumentNotNull(repo, "repo");

            var args = new CommandArguments();
            // Git keeps a rebase-merge folder inside .git while an interactive or merge-based
            // rebase is in progress. That check comes first, so a repository showing both states
            // gets "rebase --abort".
            if (os.DirectoryExists(Path.Combine(repo.LocalDotGitPath, "rebase-merge")))
            {
                args.AddArg("rebase");
                args.AddArg("--abort");
                return ExecutePGitCommand(repo, args);
            }
            else if (os.FileExists(Path.Combine(repo.LocalDotGitPath, "MERGE_HEAD")))
            {
                args.AddArg("merge");
                args.AddArg("--abort");
                return ExecutePGitCommand(repo, args);
            }
            else
            {
                // When neither marker is present, nothing is run and the call completes at once
                // with a single Unit, so callers don't need to special-case a clean repository.
                log.Warn(CultureInfo.InvariantCulture, "Was asked to abort merge, but {0} has no merge in progress", repo.LocalWorkingDirectory);
                return Observable.Return(Unit.Default);
            }
        }

        public IObservable<IBranchModel> CheckoutBranch(IRepositoryViewModel repo, IBranchModel branch)
        {
            Ensure.ArgumentNotNull(repo, "repo");
            Ensure.ArgumentNotNull(branch, "branch");

            // The validation and argument building run inside ObservableEx.Try, so exceptions
            // thrown here reach the caller through the returned observable rather than from this
            // call.
            return ObservableEx.Try(() =>
            {
                EnsureRepository(repo);
                Ensure.ArgumentNotNullOrEmptyString(branch.CanonicalName, "CanonicalName");

                // A space would split the name into two arguments on the git command line, so it
                // is refused before any process runs.
                if (branch.CanonicalName.Contains(' '))
                {
                    return Observable.Throw<IBranchModel>(new ArgumentException("Branch names cannot contain spaces"));
                }

                var args = new CommandArguments();
                args.AddArg("checkout");
                if (branch.IsToBeCreated) args.AddArg("-b");
                // A branch that exists only on the remote is checked out with -t and its remote
                // name minus "refs/remotes/". For example, "refs/remotes/origin/feature" becomes
                // "checkout -t origin/feature", or "checkout -b -t origin/feature" when
                // IsToBeCreated is set. Every other branch uses its short local name, e.g.
                // "refs/heads/feature" becomes "checkout feature".
                if (branch.IsPublished && !branch.HasLocal)
                {
                    args.AddArg("-t");
                    args.AddArg(branch.RemoteCanonicalName.Replace("refs/remotes/", string.Empty));
                }
                else
                {
                    args.AddArg(branch.CanonicalName.Replace("refs/heads/", ""));
                }

                var workingDirectory = repo.Model.LocalWorkingDirectory;
                var dotGitPath = repo.Model.LocalDotGitPath;
                log.Info("Checking out branch: {0}/{1}", workingDirectory, branch.CanonicalName);
                // The checkout process runs on the repository's queue. Only after it succeeds is
                // the repository reopened, so the returned model reflects the new state of the
                // refs.
                return queue.EnqueueObservableOperation(dotGitPath,
                    () => GitProcessErrorFilter.TryReparseProcessException(GitShell.Execute(args.ToString(), workingDirectory, true))
                           .Select(x =>
                           {
                               using (var repository = repositoryFactory.CreateRepository(dotGitPath))
                               {
                                   // GetBranchSafe finds the branch by canonical name. If checkout
                                   // reported success but the branch is still missing, an
                                   // InvalidOperationException is thrown through the observable.
                                   var b = repository.GetBranchSafe(branch.CanonicalName);
                                   if (b == null)
                                   {
                                       throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Branch '{0}' not found", branch.Name));
                                   }

                                   return b.ToBranchModel(repo);
                               }
                           }));
            });
        }

        public IObservable<IBranchModel> CreateBranch(IRepositoryViewModel repo, string name, string basedOnBranch = null)
        {
            // CoreUtility.Try yields a non-null observable only when the checks inside it throw,
            // and that observable is returned in place of the work. Null means the repository and
            // name are valid. The same pattern opens most public methods below.
            var result = CoreUtility.Try<IBranchModel>(() =>
            {
                EnsureRepository(repo);
                Ensure.ArgumentNotNullOrEmptyString(name, "name");
            });

            if (result != null)
            {
                return result;
            }

            if (name.Contains(' '))
            {
                return Observable.Throw<IBranchModel>(new ArgumentException("Branch names cannot contain spaces"));
            }

            // The branch is created with LibGit2Sharp, not with git checkout, so it only adds a
            // ref and leaves HEAD and the working directory as they are.
            return queue.EnqueueOperation(repo.Model.LocalDotGitPath, () =>
            {
                log.Info("Creating branch: {0}/{1} from {2}", repo.Model.LocalWorkingDirectory, name, basedOnBranch);
                using (var repository = repositoryFactory.CreateRepository(repo.Model.LocalDotGitPath))
                {
                    if (string.IsNullOrEmpty(basedOnBranch))
                    {
                        // With no base given, the new branch starts from whatever HEAD points at.
                        // For example, on "refs/heads/master" a branch "topic" is created at
                        // master's tip.
                        basedOnBranch = repository.Head.CanonicalName;
                    }

                    var b = repository.Branches.Add(name, basedOnBranch);

                    return b.ToBranchModel(repo);
                }
            });
        }

        public IObservable<ICommitModel> CreateCommit(ICommitToCreate commit)
        {
            var result = CoreUtility.Try<ICommitModel>(() =>
            {
                Ensure.ArgumentNotNull(commit, "commit");
            });

            if (result != null)
            {
                return result;
            }

            // Staging and committing share one queued operation and one repository instance, so no
            // other queued work on this repository can change the index between the two steps.
            return queue.EnqueueOperation(commit.Repository.LocalDotGitPath, () =>
            {
                log.Info("Creating Commit");
                using (var repository = repositoryFactory.CreateRepository(commit.Repository.LocalDotGitPath))
                {
                    // Only files whose IncludeInCommit flag is set are staged, by their paths
                    // relative to the working directory. Changes already in the index are left as
                    // they are.
                    repository.Index.Stage(commit.Files.Items
                                                .Where(p => p.IncludeInCommit)
                                                .Select(f => f.RelativePath));

                    log.Info("Creating new commit with {0} file(s). {1}", commit.SelectedFileCount, commit.Message);

                    var newCommit = repository.Commit(commit.Message);
                    return newCommit.ToCommitModel(commit.RepositoryViewModel);
                }
            });
        }

        public IObservable<RepositorySettings> GetRepositorySettings(IRepositoryModel repository)
        {
            var result = CoreUtility.Try<RepositorySettings>(() =>
            {
                EnsureRepository(repository);
            });

            if (result != null)
            {
                return result;
            }

            // Reads the origin URL and the two dot files together under the repository's queue
            // key, so a concurrent SaveRepositorySettings cannot interleave with the read.
            return queue.EnqueueOperation(repository.LocalDotGitPath, () =>
            {
                log.Info("Grabbing Repo Settings");
                using (var repo = repositoryFactory.CreateRepository(repository.LocalDotGitPath))
                {
                    var settings = new RepositorySettings();
                    string url = repo.GetRemoteOriginUrl();

                    // OriginUri is left at its default when the repository has no origin remote.
                    if (url != null)
                    {
                        settings.OriginUri = url;
                    }

                    var gitIgnore = System.IO.Path.Combine(repository.LocalWorkingDirectory, ".gitignore");
                    if (System.IO.File.Exists(gitIgnore))
                    {
                        // A byte order mark is only logged. ReadAllText with UTF-8 drops a UTF-8
                        // BOM, so the text handed back carries no marker either way.
                        if (CoreUtility.WasFileWrittenWithBom(gitIgnore))
                        {
                            log.Info("Found a .gitignore that was written with a BOM");
                        }
                        settings.GitIgnore = System.IO.File.ReadAllText(gitIgnore, Encoding.UTF8);
                    }

                    var gitAttributes = System.IO.Path.Combine(repository.LocalWorkingDirectory, ".gitattributes");
                    if (System.IO.File.Exists(gitAttributes))
                    {
                        if (CoreUtility.WasFileWrittenWithBom(gitAttributes))
                        {
                            log.Info("Found a .gitattributes that was written with a BOM.");
                        }
                        settings.GitAttributes = System.IO.File.ReadAllText(gitAttributes, Encoding.UTF8);
                    }

                    settings.RepoEndingInfo = CoreUtility.GetRepositoryInformation(repository.LocalWorkingDirectory, false, true);

                    return settings;
                }
            });
        }

        public IObservable<IBranchModel> LoadHeadForRepo(IRepositoryViewModel repo)
        {
            var result = CoreUtility.Try<IBranchModel>(() =>
            {
                EnsureRepository(repo);
            });

            if (result != null)
            {
                return result;
            }

            // Branch and head reads go straight to the task pool instead of the keyed queue, so
            // they can run while a queued write on the same repository is in flight.
            return Observable.Start(() =>
            {
                using (var repository = repositoryFactory.CreateRepository(repo.Model.LocalDotGitPath))
                {
                    return repository.ToHeadModel(repo);
                }
            }, RxApp.TaskpoolScheduler);
        }

        public IObservable<IEnumerable<IBranchModel>> LoadBranchesForRepo(IRepositoryViewModel repo)
        {
            var result = CoreUtility.Try<IEnumerable<IBranchModel>>(() =>
            {
                EnsureRepository(repo);
            });

            if (result != null)
            {
                return result;
            }

            return Observable.Start(() =>
            {
                using (var repository = repositoryFactory.CreateRepository(repo.Model.LocalDotGitPath))
                {
                    // Keeps local branches and branches of the remote named origin only. For
                    // example, "refs/remotes/upstream/main" is dropped, and
                    // "refs/remotes/origin/main" is kept.
                    return repository.Branches
                        .Where(x => x.CanonicalName.StartsWith("refs/heads", StringComparison.Ordinal) ||
                                    x.CanonicalName.StartsWith("refs/remotes/origin", StringComparison.Ordinal))
                        .ToBranchModels(repo);
                }
            }, RxApp.TaskpoolScheduler);
        }
        
        public IObservable<IEnumerable<ICommitModel>> LoadCommitsForRepo(IRepositoryViewModel repo, CommitFilter filter)
        {
            var result = CoreUtility.Try<IEnumerable<ICommitModel>>(() =>
            {
                EnsureRepository(repo);
            });

            if (result != null)
            {
                return result;
            }

            // A null filter is replaced with a default CommitFilter, so the query below can read
            // its fields without null checks.
            filter = filter ?? new CommitFilter();
            return Observable.Start(() =>
            {
                log.Info(CultureInfo.InvariantCulture, "Loading commits for repo: {0}", repo.Model.LocalWorkingDirectory);
#pragma warning disable 618
                using (var repository = repositoryFactory.CreateRepository(repo.Model.LocalDotGitPath))
                {
                    // An empty repository has no HEAD to walk from, so it yields an empty array
                    // instead of querying.
                    if (repository.Info.IsEmpty)
                    {
                        return Enumerable.Empty<ICommitModel>().ToArray();
                    }

                    var f = new LibGit2Sharp.Filter
                    {
                        SortBy = GitSortOptions.Time,
                        Since = filter.IncludeGlob == null ? (object)filter.Include : repository.Refs.FromGlob(filter.IncludeGlob),
                        Until = filter.HideGlob == null ? (object)filter.Hide : repository.Refs.FromGlob(filter.HideGlob)
                    };
            
                    // ToArray runs the walk before the using block disposes the repository,
                    // because the lazy query reads from it.
                    return repository.Commits.QueryBy(f)
                        .Take(filter.NumberOfCommits)
                        .Select(x => x.ToCommitModel(repo))
                        .ToArray();
                }
#pragma warning restore 618
            }, RxApp.TaskpoolScheduler);
        }

        public IObservable<IEnumerable<Models.File>> LoadFilesInWorkingDirectory(ICommitToCreate commit)
        {
            var result = CoreUtility.Try<IEnumerable<Models.File>>(() =>
            {
                Ensure.ArgumentNotNull(commit, "commit");
            });

            if (result != null)
            {
                return result;
            }

            // Builds "status --untracked-files=all --porcelain -z". This lists each untracked file
            // individually rather than collapsing whole directories, in NUL-terminated entries
            // that SplitMachinePorcelainFormat can parse.
            var args = new CommandArguments();
            args.AddArg("status");
            args.AddArg("--untracked-files=all");
            args.AddArg("--porcelain");
            args.AddArg("-z");

            var status = GitShell.Execute(args.ToString(), commit.Repository.LocalWorkingDirectory, false);
            // TakeLast(1) waits for the process observable to finish before status.Output is read.
            // Each output string is then split into Status entries and mapped to file models for
            // the commit.
            return GitProcessErrorFilter.TryReparseProcessException(status)
                       .TakeLast(1)
                       .SelectMany(_ => status.Output)
                       .SelectMany(SplitMachinePorcelainFormat)
                       .GetFileFromStatus(commit.Repository, commit);
        }

        /// <summary>
        /// Parses the output of git status in the NUL-terminated porcelain format.
        /// </summary>
        /// <param name="status">The raw status output</param>
        /// <returns>Structure of status objects representing a individual change to a files
        /// staged or unstaged state. Originally created to deal with file rename/moves better.</returns>
        public static IEnumerable<Status> SplitMachinePorcelainFormat(string status)
        {
            // The input must be non-empty and end in NUL, because each loop step relies on finding
            // a NUL after every path.
            Ensure.ArgumentNotNullOrEmptyString(status, "status");

            if (status.Last() != '\0')
            {
                throw new ArgumentException("The status is malformed and does not end with the '\\0' character.", "status");
            }

            // Each entry is a 3-character status field (two status letters and a space), then a
            // path and a NUL. Rename entries add the original path and a second NUL. Tracing "M
            // a.txt\0R  new.txt\0old.txt\0" gives ("M", "a.txt") after index 9, then ("R",
            // "new.txt", "old.txt"), ending at index 28, the string's length.
            var currentIndex = 0;
            while (currentIndex < status.Length)
            {
                string oldPath = null;
                // Trim removes the padding spaces around the two status letters. For example, "R
                // " becomes "R", which the rename check below relies on.
                var changeType = status.Substring(currentIndex, 3).Trim();
                currentIndex += 3;
                var filePathDelimiterIndex = status.IndexOf('\0', currentIndex);
                var path = status.Substring(currentIndex, filePathDelimiterIndex - currentIndex);
                // With -z, git writes the new path first and the original path after it. The extra
                // field is consumed here so the next loop step starts at the following entry.
                if (changeType.StartsWith("R", StringComparison.Ordinal))
                {
                    currentIndex = filePathDelimiterIndex + 1;
                    filePathDelimiterIndex = status.IndexOf('\0', currentIndex);
                    oldPath = status.Substring(currentIndex, filePathDelimiterIndex - currentIndex);
                }

                yield return new Status(changeType, path, oldPath);

                currentIndex = filePathDelimiterIndex + 1;
            }
        }

        public IObservable<Unit> SaveRepositorySettings(IRepositoryModel repo, RepositorySettings settings, bool forceWorkingDirectoryReset = false)
        {
            var result = CoreUtility.Try<Unit>(() =>
            {
                EnsureRepository(repo);
                Ensure.ArgumentNotNull(settings, "settings");
            });

            if (result != null)
            {
                return result;
            }

            // EnqueueObservableOperation is used because one branch returns the observable of a
            // git reset. That reset then completes inside the same queued operation that rewrote
            // the settings.
            return queue.EnqueueObservableOperation(repo.LocalDotGitPath, () =>
            {
                log.Info("Saving Repo Settings");
                using (var r = repositoryFactory.CreateRepository(repo.LocalDotGitPath))
                {
                    string originalOrigin = r.GetRemoteOriginUrl();

                    // The stored origin is normalized so that both an empty URL and a missing one
                    // count as null. A settings object with no OriginUri then matches a repository
                    // without origin, and the remote is left alone.
                    if (string.IsNullOrEmpty(originalOrigin))
                    {
                        originalOrigin = null;
                    }

                    if (originalOrigin != settings.OriginUri)
                    {
                        r.SetRemoteOriginUrl(settings.OriginUri);
                    }

                    // The current .gitattributes is read before WriteDotFile replaces it, because
                    // the comparison below needs the old text.
                    string originalGitAttributes = null;
                    string gitAttributesFile = System.IO.Path.Combine(repo.LocalWorkingDirectory, ".gitattributes");

                    if (System.IO.File.Exists(gitAttributesFile))
                    {
                        originalGitAttributes = System.IO.File.ReadAllText(gitAttributesFile, Encoding.UTF8);
                    }

                    WriteDotFile(repo, ".gitignore", settings.GitIgnore);
                    WriteDotFile(repo, ".gitattributes", settings.GitAttributes);

                    // The comparison ignores case, so a change in letter case alone does not
                    // rebuild the index. forceWorkingDirectoryReset rebuilds it regardless.
                    if (forceWorkingDirectoryReset || !string.Equals(originalGitAttributes, settings.GitAttributes, StringComparison.OrdinalIgnoreCase))
                    {
                        // We have to blow away the index entirely because there is no
                        // way to "refresh" the index without running git directly ie:
                        // git rm -r --cached .; git reset;
                        try
                        {
                            var index = Path.Combine(repo.LocalDotGitPath, "index");
                            File.Delete(index);
                        }
                        catch (Exception ex)
                        {
                            log.WarnException("Failed to delete the index as part of changing .gitattributes", ex);
                            return Observable.Return(Unit.Default);
                        }

                        // "git reset" recreates the deleted index from HEAD, and git applies the
                        // new attributes while rebuilding it. A failing reset is swallowed into a
                        // single Unit, so saving settings still reports success.
                        return GitShell.Execute("reset", repo.LocalWorkingDirectory, true).Catch(Observable.Return(Unit.Default));
                    }
                    else
                    {
                        // When we get here, either we're not changing gitattributes at 
                        // all, or gitattributes was newly created - in either case, 
                        // there's nothing we need to do at all.
                        return Observable.Return(Unit.Default);
                    }
                }
            });
        }

        /// <summary>
        /// Writes only when the text changes. With the file absent, orig stays null, so null
        /// contents write nothing while any non-null contents, even empty, create the file.
        /// </summary>
        static void WriteDotFile(IRepositoryModel repo, string filename, string contents)
        {
            string orig = null;
            string file = Path.Combine(repo.LocalWorkingDirectory, filename);
            if (File.Exists(file))
            {
                // An empty string will delete the file we are writing to, what we really want
                // is to rm the full path on disk it but leave the file in the index as updated via GUI
                if (string.IsNullOrEmpty(contents))
                {
                    File.Delete(file);
                    return;
                }
                else
                {
                    orig = File.ReadAllText(file);
                }
            }

            // Skipping identical contents leaves the file's timestamp unchanged when nothing
            // differs.
            if (orig != contents)
            {
                File.WriteAllText(file, contents);
            }
        }

        public IObservable<Unit> PushBranchToRemote(IRepositoryModel repo, string remoteBranchName)
        {
            var args = new CommandArguments();
            // "push -u origin feature" publishes the branch and records origin/feature as its
            // upstream.
            args.AddArg("push -u origin {0}", remoteBranchName);
            return ExecutePGitCommand(repo, args);
        }

        public IObservable<Unit> DeleteBranchFromRemote(IRepositoryModel repo, string remoteBranchName)
        {
            var args = new CommandArguments();
            // A refspec with an empty source, e.g. ":feature", tells git to delete that branch on
            // origin.
            args.AddArg("push origin :{0}", remoteBranchName);
            return ExecutePGitCommand(repo, args);
        }

        public IObservable<Unit> PruneRemote(IRepositoryModel repository, string remoteName)
        {
            var args = new CommandArguments();
            // "remote prune origin" removes local remote-tracking refs whose branches no longer
            // exist on that remote.
            args.AddArg("remote prune {0}", remoteName);
            return ExecutePGitCommand(repository, args);
        }

        public IObservable<Unit> DiscardChanges(IRepositoryModel repo, IFile file)
        {
            // Untracked files have no committed version to restore, so discarding them means
            // deleting them from disk.
            if (file.IsUntracked)
            {
                Action deleteFile = () =>
                {
                    var fileInfo = new FileInfo(Path.Combine(repo.LocalWorkingDirectory, file.RelativePath));
                    fileInfo.Delete();
                };

                try
                {
                    // Deletion is attempted through Retry(3). An exception that escapes is shown
                    // to the user, and the observable still completes with Unit, so callers see no
                    // error.
                    deleteFile.Retry(3);
                }
                catch (Exception ex)
                {
                    StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.DiscardFileChangesFailed, file.FullPath);
                }

                return Observable.Return(Unit.Default);
            }

            // internally we need to call the checkout command...
            var args = new CommandArguments();
            args.AddArg("checkout");
            args.AddArg("HEAD");
            // The path is quoted so names with spaces stay one argument. "checkout HEAD -- path"
            // overwrites both the index entry and the working file with the committed version.
            args.AddArg("-- \"{0}\"", file.RelativePath);

            return ExecutePGitCommand(repo, args);
        }

        public IObservable<Unit> DeleteBranch(IRepositoryModel repo, string branchName)
        {
            // The branch is removed through LibGit2Sharp under the repository's queue. The name is
            // passed through as given, and no git process is started.
            return queue.EnqueueOperation(repo.LocalDotGitPath, () =>
            {
                log.Info("Deleting Branch: {0} - {1}", repo.LocalWorkingDirectory, branchName);
                using (var r = repositoryFactory.CreateRepository(repo.LocalDotGitPath))
                {
                    r.Branches.Remove(branchName);
                    return Unit.Default;
                }
            });
        }

        /// <summary>
        /// Validates the view-model form and its Model before any method reaches
        /// repo.Model.LocalDotGitPath. An empty path is rejected as well as a null one, because it
        /// is used as the queue key.
        /// </summary>
        public void EnsureRepository(IRepositoryViewModel repo)
        {
            Ensure.ArgumentNotNull(repo, "repo");
            Ensure.ArgumentNotNull(repo.Model, "repo.Model");
            Ensure.ArgumentNotNullOrEmptyString(repo.Model.LocalDotGitPath, "repo.Model.LocalDotGitPath");
        }

        /// <summary>
        /// Same checks for callers that hold the model directly.
        /// </summary>
        public void EnsureRepository(IRepositoryModel repo)
        {
            Ensure.ArgumentNotNull(repo, "repo");
            Ensure.ArgumentNotNullOrEmptyString(repo.LocalDotGitPath, "LocalDotGitPath");
        }

        public IObservable<IEnumerable<IFile>> LoadFiles(IRepositoryModel repository, ICommitIdentity commit)
        {
            Ensure.ArgumentNotNull(repository, "repository");
            Ensure.ArgumentNotNull(commit, "commit");

            var argsBuilder = new CommandArguments();
            // Builds "diff-tree --root -m -r -z --name-status <sha>". --root lets a root commit
            // list its files against an empty tree. -m lists merge commits against each parent, -r
            // descends into subdirectories, and -z separates status letters and paths with NULs.
            argsBuilder.AddArg("diff-tree");
            argsBuilder.AddArg("--root");
            argsBuilder.AddArg("-m");
            argsBuilder.AddArg("-r");
            argsBuilder.AddArg("-z");
            argsBuilder.AddArg("--name-status");
            argsBuilder.AddArg(commit.Sha);

            var res = GitShell.Execute(argsBuilder.ToString(), repository.LocalWorkingDirectory, false);

            // After the process finishes, its combined output is split on NUL, dropping the empty
            // piece after the final NUL, and the alternating status and path tokens are handed to
            // ParseDiffTreeOutput.
            return GitProcessErrorFilter.TryReparseProcessException(res)
                .TakeLast(1)
                .SelectMany(_ => res.CombinedOutput)
                .SelectMany(x => x.Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries))
                .ParseDiffTreeOutput(repository, commit);
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Automatically disposed when the observable completes.")]
        public IObservable<string> LoadDiffForFile(IFile file)
        {
            var result = CoreUtility.Try<string>(() =>
            {
                Ensure.ArgumentNotNull(file, "file");
            });

            if (result != null)
            {
                return result;
            }

            var repo = file.Repository;

            // The diff generator renders diff lines through the embedded mustache template. When a
            // fallback font was chosen, every "Consolas" in the produced XAML is swapped for it.
            var diffGenerator = new XamlDiffGenerator(embeddedResources.GitHubDiffMustacheTemplateResource, xaml =>
                fixedWidthFallbackFont != null ? xaml.Replace("Consolas", fixedWidthFallbackFont) : xaml);

            // The key combines the .git path and the file's relative path, so diffs queue apart
            // from other repository work, and two loads of the same file run one after the other.
            return queue.EnqueueOperation(repo.LocalDotGitPath + "-diff-" + file.RelativePath, () =>
            {
                // IsDiffLoading stays true for the whole render, and the finally block clears it
                // even when reading or diffing throws.
                file.IsDiffLoading = true;

                try
                {
                    if (file.IsUntracked)
                    {
                        string path = Path.Combine(repo.LocalWorkingDirectory, file.RelativePath);
                        byte[] text = File.ReadAllBytes(path);
                        // The working-directory prefix is stripped so the heuristic sees a
                        // repository-relative name alongside the file's bytes when judging binary
                        // content and text encoding.
                        HeuristicFileInformation fileInfo = HeuristicFileInformation.GetInformationForBlob(path.Replace(repo.LocalWorkingDirectory, ""), new MemoryStream(text));
                        Encoding encoding = fileInfo.TextEncoding;

                        if (fileInfo.IsBinaryFile)
                        {
                            var binaryDiff = new[] { "diff /foo /bar", "Binary files differ" };
                            return diffGenerator.GenerateXamlFromDiff(binaryDiff);
                        }

                        // The whole file is shown as added: carriage returns are dropped, and
                        // every line gets a "+" prefix. For "a\r\nb\n", splitting gives "a", "b"
                        // and "", so three lines "+a", "+b" and "+" follow a "@@ -0,0 +1,3 @@"
                        // hunk header.
                        var entireFile = encoding.GetString(text).Replace("\r", "").Split('\n');
                        var diffgram = new List<string>(entireFile.Select(line => string.Format(CultureInfo.InvariantCulture, "+{0}", line)));
                        diffgram.InsertRange(0, new[]
                        {
                            "diff",
                            string.Format(CultureInfo.InvariantCulture, "@@ -0,0 +1,{0} @@", diffgram.Count)
                        });

                        return diffGenerator.GenerateXamlFromDiff(diffgram);
                    }

                    IObservable<string> diff = ExecuteDiffCommand(file, repo.LocalWorkingDirectory);
                    // ToEnumerable blocks this queued operation until the git process has produced
                    // all of its lines.
                    return diffGenerator.GenerateXamlFromDiff(diff.ToEnumerable().ToList());
                }
                finally
                {
                    file.IsDiffLoading = false;
                }
            });
        }

        /// <summary>
        /// Merges the branches into the working directory, checking out the
        /// merge head if it is not already checked out.
        /// </summary>
        /// <param name="mergeBase">The branch that will be merged into the mergeHead</param>
        /// <param name="mergeHead">The branch that the mergeBase will be merged into</param>
        /// <param name="repo">The repository to merge in</param>
        /// <returns>Observable with the result of the operation</returns>
        public IObservable<Unit> MergeBranches(IRepositoryModel repo, IBranchModel mergeBase,
            IBranchModel mergeHead)
        {
            // The current HEAD's short and canonical names are read under the queue first, so the
            // user can be returned to that branch afterwards.
            var x = queue.EnqueueOperation(repo.LocalDotGitPath, () =>
            {
                using (var r = repositoryFactory.CreateRepository(repo.LocalDotGitPath))
                {
                    var branch = r.Head;
                    return new Tuple<string, string>(branch.Name, branch.CanonicalName);
                }
            });
            return x.SelectMany(tuple =>
            {
                var branchName = tuple.Item1;
                var canonicalName = tuple.Item2;
                // If the mergeHead branch is already checked out
                if (canonicalName == mergeHead.CanonicalName)
                {
                    return MergeBranch(repo, mergeBase);
                }
                // Checkout the mergeHead branch, then merge
                return
                    (from z in Checkout(repo, mergeHead.Name)
                     from y in MergeBranch(repo, mergeBase)
                     from free in Checkout(repo, branchName) // put the user back on their original branch
                     select free);
            });
        }

        public IObservable<Unit> ResetHard(IRepositoryModel repo, ICommitIdentity commit)
        {
            var args = new CommandArguments();
            args.AddArg("reset");
            args.AddArg("--hard");

            // With no commit, "reset --hard" resets to HEAD, which throws away staged and unstaged
            // changes to tracked files.
            if (commit != null)
            {
                args.AddArg(commit.Sha);
            }

            return ExecutePGitCommand(repo, args);
        }

        public IObservable<Unit> RevertCommit(IRepositoryModel repo, ICommitIdentity commit)
        {
            var args = new CommandArguments();
            // "revert <sha>" adds a new commit that undoes that commit's changes without rewriting
            // history.
            args.AddArg("revert");
            args.AddArg(commit.Sha);
            return ExecutePGitCommand(repo, args);
        }

        public IObservable<Unit> RollBackToCommit(IRepositoryModel repo, ICommitIdentity commit, bool useParent)
        {
            var args = new CommandArguments();
            args.AddArg("reset");
            args.AddArg("--mixed");
            // A mixed reset moves the branch and index but keeps working files. With useParent,
            // "abc" becomes "abc^", so the chosen commit's own changes return to the working
            // directory as unstaged edits.
            args.AddArg(string.Format(CultureInfo.InvariantCulture, "{0}{1}", commit.Sha, useParent ? "^" : ""));
            return ExecutePGitCommand(repo, args);
        }

        /// <summary>
        /// Initializes a repo at the given path. Local repo paths are ALWAYS the working
        /// directory.
        /// </summary>
        /// <param name="path">Local path to save the repo to</param>
        /// <returns>.git folder path, or null if there was an issue</returns>
        public string Init(string path)
        {
            // A null repository from the factory is passed on as a null path. Otherwise Info.Path
            // is the .git folder inside the given working directory.
            var result = repositoryFactory.InitRepository(path);
            if (result == null)
            {
                return null;
            }

            return result.Info.Path;
        }

        /// <summary>
        /// Used only by MergeBranches. It takes a short branch name and queues the checkout like
        /// any other git command.
        /// </summary>
        IObservable<Unit> Checkout(IRepositoryModel repo, string branchName)
        {
            var args = new CommandArguments();
            args.AddArg("checkout");
            args.AddArg(branchName);

            return ExecutePGitCommand(repo, args);
        }

        public IObservable<string> ExecuteDiffCommand(IFile file, string localWorkingDirectory)
        {
            var c = file.Commit;
            var args = new CommandArguments();
            args.AddArg("--no-pager");

            // A commit with no parents can't be diffed against "sha^", so "show --format=format:"
            // is used to print only its patch without the commit header.
            if (c != null && c.ParentCount == 0)
            {
                args.AddArg("show");
                args.AddArg("--format=format:");
            }
            else
            {
                args.AddArg("diff");
            }

            // For a commit with a parent, "abc" becomes "abc^..abc", the change that commit
            // introduced. A root commit uses just "abc", and without a commit the working
            // directory is diffed against HEAD.
            if (c != null && c.Sha != null)
            {
                args.AddArg(c.ParentCount != 0 ? "{0}^..{0}" : "{0}", c.Sha);
            }
            else
            {
                args.AddArg("HEAD");
            }
            args.AddArg("--no-ext-diff");
            args.AddArg("--no-color");
            args.AddArg("-- \"{0}\"", file.RelativePath);

            var res = GitShell.Execute(args.ToString(), localWorkingDirectory, true);

            // Output is normalized to "\n" and split into single lines. The second merged stream
            // emits nothing, but the result only completes once the process observable itself
            // completes.
            return Observable.Merge(
                GitProcessErrorFilter.TryReparseProcessException(res)
                                     .SelectMany(_ => res.Output)
                                     .Select(x => x.Replace("\r\n", "\n"))
                                     .SelectMany(x => x.Split('\n')),
                res.SelectMany(_ => Observable.Empty<string>()));
        }

        /// <summary>
        /// Shared path for queued git commands: the repository is validated, then the command runs
        /// in its working directory under the .git path key. Process failures are reparsed by
        /// GitProcessErrorFilter before reaching the caller.
        /// </summary>
        protected IObservable<Unit> ExecutePGitCommand(IRepositoryModel repo, CommandArguments args)
        {
            var result = CoreUtility.Try<Unit>(() =>
            {
                EnsureRepository(repo);
            });

            if (result != null)
            {
                return result;
            }

            return queue.EnqueueObservableOperation(repo.LocalDotGitPath, () =>
                GitProcessErrorFilter.TryReparseProcessException(GitShell.Execute(args.ToString(), repo.LocalWorkingDirectory, true)));
        }

        public IObservable<Unit> MergeBranch(IRepositoryModel repo, IBranchModel mergeBase)
        {
            var args = new CommandArguments();
            args.AddArg("merge");
            //By default we will merge the remote branch if it exists, to stay in line with a pull action.
            if (mergeBase.IsPublished)
            {
                args.AddArg(mergeBase.RemoteCanonicalName.Replace("refs/remotes/", ""));
            }
            else
            {
                args.AddArg(mergeBase.Name);
            }

            return ExecutePGitCommand(repo, args);
        }

        public IObservable<string> GetRemoteCanonicalName(IBranchModel branch)
        {
            Ensure.ArgumentNotNull(branch, "branch");

            // Validation and the lookup run inside ObservableEx.Try, so a bad branch or repository
            // reaches the caller through the observable.
            return ObservableEx.Try(() =>
            {
                EnsureRepository(branch.Repository);
                Ensure.ArgumentNotNullOrEmptyString(branch.CanonicalName, "CanonicalName");
                var repoModel = branch.Repository;

                using (var repo = repositoryFactory.CreateRepository(repoModel.LocalDotGitPath))
                {
                    var retrievedBranch = repo.Branches[branch.CanonicalName];
                    // A branch LibGit2Sharp can't find is logged and yields a single null rather
                    // than an error.
                    if (retrievedBranch == null)
                    {
                        log.Warn(CultureInfo.InvariantCulture, "Failed to get lg2s branch `{0}` in repository `{1}`.", branch.CanonicalName, repo.Info != null ? repo.Info.Path : repoModel.LocalDotGitPath);
                        return Observable.Return<string>(null);
                    }

                    // A tracking branch reports its upstream's canonical name, e.g.
                    // "refs/remotes/origin/feature". Any other branch reports its own canonical
                    // name.
                    return Observable.Return(retrievedBranch.IsTracking && retrievedBranch.TrackedBranch != null ? retrievedBranch.TrackedBranch.CanonicalName : retrievedBranch.CanonicalName);
                }
            });
        }
    }
}
