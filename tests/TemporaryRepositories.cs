/*
 * Builds a throwaway git repository for tests. The constructor wires a portable git shell, a git
 * client, an app context that answers a few services and a repository model factory. It then
 * initialises "work", writes the given files, commits them and opens the result as a repository
 * model. Helpers add further repositories, a bare origin and clones under the same root, run git,
 * and read or write files in the work tree. Fake builds interface objects from a name-to-function
 * table through a remoting proxy. Dispose shuts the model down and then deletes the whole root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.Models;
using GitHub.Models.Repositories;
using GitHub.PortableGit.Helpers;
using GitHub.ViewModels;

namespace GitHub.Tests
{
    // A temporary folder holding the repository "work" with one commit of the given files, opened
    // through the program's repository model with the services that the model asks its context for;
    // the git layer and workspace tests run on it.
    public abstract class TemporaryRepositories : IDisposable
    {
        protected readonly string root = Path.Combine(Path.GetTempPath(), "git-" + Guid.NewGuid().ToString("N"));
        protected readonly GitShell shell;
        protected readonly GitClient gitClient;
        protected readonly IUsageTracker usageTracker = Fake.Of<IUsageTracker>();
        protected readonly RepositoryModelFactory repositories;
        protected readonly string work;
        protected readonly IRepositoryModel repository;
        /// <summary>
        /// A single queue is returned for every IKeyedOperationQueue request, so every model opened
        /// here shares it.
        /// </summary>
        readonly KeyedOperationQueue queue = new KeyedOperationQueue();

        protected TemporaryRepositories(params (string Path, string Text)[] files)
        {
            var os = new OperatingSystemFacade(new GitHubEnvironment(new OperatingSystemInfo()));
            var portableGit = new PortableGitManager(os, new ProgramInfo(), new ZipFileArchive());
            shell = new GitShell(portableGit);
            var diffViewModels = Fake.Of<IDiffViewModelFactory>();
            gitClient = new GitClient(shell, os, usageTracker, new Lazy<IDiffViewModelFactory>(() => diffViewModels), new GitLfsFilter(portableGit));
            // GetService forwards the requested type to Service. Any other context member returns
            // null or its type's default.
            var appContext = Fake.Of<IAppContext>(
                ("get_GitClient", _ => gitClient),
                ("get_OperatingSystem", _ => os),
                ("GetService", args => Service((Type)args[0])));
            repositories = new RepositoryModelFactory(appContext, new RepositoryFactory());

            // Each constructor argument is a (path, text) pair relative to the work tree. The
            // initial commit gives the repository a HEAD before the model is opened.
            work = NewRepository("work");
            foreach (var file in files)
                Write(file.Path, file.Text);
            Git(work, "add -A");
            Git(work, "commit -q -m first");
            repository = Open(work);
        }

        public virtual void Dispose()
        {
            repository.Shutdown().Wait();
            // Git marks its object files read-only, and Directory.Delete fails on read-only files,
            // so every attribute is reset first.
            foreach (var file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
                File.SetAttributes(file, FileAttributes.Normal);
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Answers the app context's GetService, and unknown types yield null. SmudgeTail and
        /// RepositoryFactory are created anew for each request, while the others are shared
        /// instances.
        /// </summary>
        object Service(Type type)
        {
            if (type == typeof(IGitProcessExecutor)) return shell;
            if (type == typeof(IGitLfsSmudgeTail)) return new SmudgeTail();
            if (type == typeof(IKeyedOperationQueue)) return queue;
            if (type == typeof(IRepositoryFactory)) return new RepositoryFactory();
            if (type == typeof(IUsageTracker)) return usageTracker;
            return null;
        }

        protected string NewRepository(string name)
        {
            var path = Path.Combine(root, name);
            Directory.CreateDirectory(path);
            // Passing -b master pins the initial branch name regardless of the machine's git
            // defaults; the branch and sync tests expect "master".
            Git(path, "init -q -b master");
            // Commits fail without a user name and email, so every repository made here gets a
            // local identity.
            SetIdentity(path);
            return path;
        }

        protected string AddOrigin()
        {
            var origin = Path.Combine(root, "origin.git");
            Directory.CreateDirectory(origin);
            Git(origin, "init -q --bare -b master");
            // The origin path is quoted because the temporary root can contain spaces.
            Git(work, "remote add origin \"" + origin + "\"");
            return origin;
        }

        protected string Clone(string origin, string name)
        {
            // The clone runs from root, so it lands beside "work", and it gets its own identity so
            // it can commit.
            Git(root, "clone -q \"" + origin + "\" " + name);
            var path = Path.Combine(root, name);
            SetIdentity(path);
            return path;
        }

        void SetIdentity(string path)
        {
            Git(path, "config user.name Test");
            Git(path, "config user.email test@example.com");
        }

        protected IRepositoryModel Open(string path)
        {
            // The model is located by its .git folder with a trailing separator plus the work tree
            // path. Wait blocks until the observable yields the model.
            return repositories.GetLocalRepository(Path.Combine(path, ".git") + Path.DirectorySeparatorChar, path).Wait();
        }

        protected IList<string> Git(string directory, string arguments)
        {
            var process = shell.Execute(arguments, directory, false);
            // TakeLast(1) waits for the git process to finish, so any error it signals comes out
            // of Wait as an exception. The output lines are then collected into one list.
            return process.TryReparseProcessException().TakeLast(1).SelectMany(_ => process.Output.ToList()).Wait();
        }

        protected void Write(string relativePath, string text)
        {
            var path = Path.Combine(work, relativePath);
            // Missing parent folders are created, so a path such as src/Lib.csproj can be written
            // directly.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        protected string Read(string relativePath)
        {
            return File.ReadAllText(Path.Combine(work, relativePath));
        }

        // Implements an interface with the given members (by method name, "get_X" for a property);
        // every other member does nothing and returns the default of its type.
        internal class Fake : RealProxy
        {
            readonly Dictionary<string, Func<object[], object>> members;

            Fake(Type type, IEnumerable<(string, Func<object[], object>)> members) : base(type)
            {
                // Duplicate names keep only their first entry. A caller's members listed before
                // defaults therefore override them.
                this.members = members.GroupBy(m => m.Item1).ToDictionary(g => g.Key, g => g.First().Item2);
            }

            public static T Of<T>(params (string, Func<object[], object>)[] members)
            {
                return (T)new Fake(typeof(T), members).GetTransparentProxy();
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                var method = (System.Reflection.MethodInfo)call.MethodBase;
                Func<object[], object> member;
                // Unlisted members get a default. For example, a property returning bool yields
                // false, one returning an interface yields null, and a void method returns null.
                var result = members.TryGetValue(method.Name, out member)
                    ? member(call.Args)
                    : method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
                // The reply carries no out arguments, so listed members cannot set out parameters.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
