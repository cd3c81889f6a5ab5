/*
 * Implements the operating-system abstraction as one shared MEF export that mostly forwards to
 * System.IO. FindLocalRepositories runs a task for each subscription. A root that itself holds a
 * .git entry is reported alone; otherwise each visible top-level subfolder is walked depth first,
 * in name order, and its repositories are reported as one batch, with empty batches skipped. The
 * subscription's cancellation token reaches both the task and the walk. IsGitRepo builds on
 * ContainsGitDirectory and adds bare repositories.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace GitHub.IO
{
    [Export(typeof(IOperatingSystem))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OperatingSystemFacade : IOperatingSystem
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        [ImportingConstructor]
        public OperatingSystemFacade(IEnvironment environment)
        {
            Environment = environment;
        }

        public IEnvironment Environment { get; private set; }

        public IFile GetFile(string path)
        {
            return new FileWrapper(path);
        }

        public IDirectory GetDirectory(string path)
        {
            return new DirectoryWrapper(path);
        }

        public IEnumerable<IFile> GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            // EnumerateFiles reads lazily, so the folder is listed, and any access error thrown,
            // only as the caller iterates.
            return Directory.EnumerateFiles(path, searchPattern, searchOption).Select(file => (IFile)new FileWrapper(file));
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public Stream CreateFile(string path)
        {
            return File.Create(path);
        }

        public IFile CreateTempFile()
        {
            // GetTempFileName creates an empty file under a unique name, so the file already
            // exists on return.
            return new FileWrapper(Path.GetTempFileName());
        }

        public string GetParentDirectory(string path)
        {
            // GetParent gives null for a root such as "C:\", and that throws the same way as a
            // parent that is absent.
            var parent = Directory.GetParent(path);
            if (parent == null || !parent.Exists)
            {
                throw new DirectoryNotFoundException("The parent directory of '" + path + "' does not exist.");
            }
            return parent.FullName;
        }

        /// <summary>
        /// A working directory with a .git folder (or the .git file of a submodule or worktree),
        /// or a git directory itself, such as a bare repository.
        /// </summary>
        public bool IsGitRepo(string path)
        {
            // The second test matches a folder that holds a HEAD file plus objects and refs
            // folders, e.g. a bare repository such as project.git.
            return ContainsGitDirectory(path)
                || (File.Exists(Path.Combine(path, "HEAD"))
                    && Directory.Exists(Path.Combine(path, "objects"))
                    && Directory.Exists(Path.Combine(path, "refs")));
        }

        public bool ContainsGitDirectory(string path)
        {
            var dotGit = Path.Combine(path, ".git");
            return Directory.Exists(dotGit) || File.Exists(dotGit);
        }

        public IObservable<IEnumerable<string>> FindLocalRepositories(string rootDirectory)
        {
            return Observable.Create<IEnumerable<string>>((observer, cancel) => Task.Run(() =>
            {
                // Resolved when the sequence is subscribed, not when FindLocalRepositories is
                // called.
                var root = rootDirectory ?? Environment.UserProfilePath;
                if (ContainsGitDirectory(root))
                {
                    // The task then ends, so the sequence completes after this single batch.
                    observer.OnNext(new[] { root });
                    return;
                }

                // A folder with no repositories sends nothing, so there may be fewer batches than
                // folders.
                foreach (var folder in GetSearchableSubdirectories(root))
                {
                    var found = FindRepositoriesUnder(folder, cancel);
                    if (found.Count > 0)
                    {
                        observer.OnNext(found);
                    }
                }
            }, cancel));
        }

        /// <summary>
        /// Walks the tree below the folder. A repository is reported and not entered, so
        /// repositories nested inside it (submodules, vendored clones) are not reported.
        /// </summary>
        List<string> FindRepositoriesUnder(string folder, CancellationToken cancel)
        {
            var found = new List<string>();
            var pending = new Stack<string>();
            pending.Push(folder);
            // The token is checked before each folder, so a cancelled walk returns what it has
            // found so far.
            while (pending.Count > 0 && !cancel.IsCancellationRequested)
            {
                var directory = pending.Pop();
                if (ContainsGitDirectory(directory))
                {
                    found.Add(directory);
                    continue;
                }
                // Pushed in reverse so they pop in ascending order: children A, B and C are pushed
                // as C, B, A, and A is searched first.
                foreach (var subdirectory in GetSearchableSubdirectories(directory).Reverse())
                {
                    pending.Push(subdirectory);
                }
            }
            return found;
        }

        /// <summary>
        /// Hidden folders are skipped, and so are junctions and symbolic links, which could lead
        /// the walk in circles. A folder that can't be read counts as empty.
        /// </summary>
        static IEnumerable<string> GetSearchableSubdirectories(string directory)
        {
            try
            {
                // ToList reads the folder inside the try, so access errors are caught here and not
                // later while the caller iterates.
                return new DirectoryInfo(directory).GetDirectories()
                    .Where(d => (d.Attributes & (FileAttributes.Hidden | FileAttributes.ReparsePoint)) == 0)
                    .Select(d => d.FullName)
                    .OrderBy(d => d, StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
            {
                // Any other exception type propagates.
                log.Debug("Skipping unreadable folder '{0}': {1}", directory, ex.Message);
                return Enumerable.Empty<string>();
            }
        }

        public IShellLink CreateShellLink()
        {
            return new ShellLink();
        }

        public IShellLink GetShellLink(string path)
        {
            return ShellLink.Load(path);
        }
    }
}
