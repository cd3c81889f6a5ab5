/*
 * Drives workspace operations against the real git repository from TemporaryRepositories, which
 * starts with one committed a.txt. Each test wires a view model, menu or helper to git and the
 * repository model, runs its command to completion with Wait, and then checks the outcome with
 * direct git commands or file reads. A user-error handler registered in the constructor records
 * every error or question and answers cancel, so tests can assert what was asked and rely on the
 * cancel path. Workspace builds the IRepositoryViewModel each piece receives from a member table
 * that tests can extend or override.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using Caliburn.Micro;
using GitHub.Api;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.Models;
using GitHub.Models.Repositories;
using GitHub.PortableGit.Helpers;
using GitHub.RepositoryConnections;
using GitHub.SampleData;
using GitHub.ViewModels;
using GitHub.ViewModels.ComparisonGraph;
using ReactiveUI;
using ReactiveUI.Xaml;
using Xunit;

namespace GitHub.Tests
{
    // The repository workspace's jobs (F2-F4, F7-F9, F11, F16; also E4, E5, E7 and the password
    // prompt) driven through the view models that RepositoryViewModel composes, on temporary repositories. RepositoryViewModel itself can't be
    // built under Mono (the selected commit's avatar is a WPF image), so a stand-in for it hands
    // each view model what the workspace hands it.
    public class WorkspaceJobTests : TemporaryRepositories
    {
        /// <summary>
        /// Every user error raised during a test, in order; tests look for a particular kind with
        /// Assert.Contains.
        /// </summary>
        readonly List<UserError> userErrors = new List<UserError>();
        readonly IDisposable errorHandler;

        public WorkspaceJobTests() : base(("a.txt", "a\n"))
        {
            // The undo banner and the error dialogs are user errors; the tests answer them with
            // cancel and look at what was asked.
            errorHandler = UserError.RegisterHandler(error =>
            {
                userErrors.Add(error);
                return Observable.Return(RecoveryOptionResult.CancelOperation);
            });
        }

        public override void Dispose()
        {
            // The handler is unregistered first; the base then shuts the model down and deletes
            // the folder.
            errorHandler.Dispose();
            base.Dispose();
        }

        [Fact]
        public void DiscardFromTheFilesMenuRestoresTheFile()
        {
            // The work tree now differs from the committed "a\n", so the file list holds exactly
            // one modified file for Single.
            Write("a.txt", "changed\n");
            var newCommit = NewCommit(Workspace());
            newCommit.RefreshWorkingDirectory().Wait();
            // Selecting the only file makes the context menu's "Discard changes" act on it.
            newCommit.Files.SelectedItem = newCommit.Files.Items.Single();

            ((MenuItem<Unit>)newCommit.ContextMenu.Items.Single(i => i.Name == "Discard changes")).Command.ExecuteAsync().Wait();

            Assert.Equal("a\n", Read("a.txt"));
            // Discarding also raises an undo offer as a user error, which the handler recorded.
            Assert.Contains(userErrors, e => e is UndoUserError);
        }

        [Fact]
        public void UndoMostRecentCommitFromTheToolsMenuKeepsItsChangesAndMessage()
        {
            Write("a.txt", "a2\n");
            // A second commit gives master two local commits, so the most recent one can be
            // undone.
            Git(work, "commit -q -am second");
            // Up to ten commits, read through a concurrent connection, become the branch's commit
            // list for the graph.
            var commits = repository.CreateConcurrentConnection(c => c.FilterCommits(new CommitFilter(), 10)).Wait();
            // The blank title and description let the test see that undo fills them from the
            // undone commit.
            var newCommit = new NewCommitViewModelDesigner { MessageTitle = null, MessageDescription = null };
            // An unpublished branch: every commit of the graph is local, the latest first.
            var graph = new ComparisonGraphViewModel(Observable.Return<IGraph>(new BranchGraph(new Branch("master", null, null, commits))),
                Command(), Command(), (l, t, w, h) => Observable.Return(Unit.Default), (g, b) => Observable.Empty<IEnumerable<ICommitModel>>(),
                Command(), Command(), Command());
            // ComparisonGraph and NewCommit are added to the default workspace members, so the
            // menu reads the graph and the form built above.
            var menu = new RepositoryOptionsMenu(Workspace(("get_ComparisonGraph", _ => graph), ("get_NewCommit", _ => newCommit)),
                gitClient, Fake.Of<IGitShellLauncher>(), Fake.Of<IBrowser>());

            var undo = (MenuItem<ICommitModel>)menu.MenuItems.Items.Single(i => i.Name == "Undo most recent commit");
            undo.Command.ExecuteAsync().Wait();

            // Example: after undo, HEAD is back at "first", a.txt still holds "a2\n", and the
            // form's title is "second".
            Assert.Equal("first", Git(work, "log -1 --format=%s").Single());
            Assert.Equal("a2\n", Read("a.txt"));
            Assert.Equal("second", newCommit.MessageTitle);
        }

        // A repository with no commits yet opens: its head is read, its new file listed, and the first
        // commit made as the commit form makes it.
        [Fact]
        public void NewRepositoryWithoutCommitsOpensListsItsFileAndTakesTheFirstCommit()
        {
            var path = NewRepository("new");
            File.WriteAllText(Path.Combine(path, "n.txt"), "n\n");
            var fresh = Open(path);

            // A repository with an unborn HEAD still reports its branch name, master.
            Assert.Equal("master", fresh.RefreshHead().Wait().Branch.Name);
            // Model and RefreshHead are overridden, so the commit form works on this new
            // repository instead of "work". Fake keeps these first entries over Workspace's
            // defaults.
            var newCommit = NewCommit(Workspace(("get_Model", _ => fresh), ("RefreshHead", _ => fresh.RefreshHead().Select(h => Unit.Default))));
            newCommit.RefreshWorkingDirectory().Wait();
            Assert.Equal(new[] { "n.txt" }, newCommit.Files.Items.Select(f => f.RelativePath));
            var files = newCommit.Files.GetFilesSelectedForCommit();
            // Commits the files the form has selected through an exclusive connection.
            fresh.CreateExclusiveConnection(conn => conn.Commit(files, "first")).Wait();
            Assert.Equal("first", Git(path, "log -1 --format=%s").Single());
            // The model's refreshed tip must equal git's HEAD, which shows it picked up the new
            // commit.
            Assert.Equal(Git(path, "rev-parse HEAD").Single(), fresh.RefreshHead().Wait().TipSha.FullSha);
            // This model is separate from the base class's, so it is shut down here before the
            // root folder is deleted.
            fresh.Shutdown().Wait();
        }

        [Fact]
        public void NewBranchIsCreatedAndCheckedOutThenTheSwitcherGoesBack()
        {
            var createBranch = new CreateBranchPopupViewModel(repository, gitClient, Observable.Return(true));
            createBranch.BranchSelection.RefreshBranches.ExecuteAsync().Wait();
            createBranch.NewBranchNameImmediate = "my feature";

            // Example: the space in "my feature" becomes a hyphen, giving "my-feature" both in the
            // model and in git.
            createBranch.Create.ExecuteAsync().Wait();

            Assert.Equal("my-feature", repository.Head.Branch.Name);
            Assert.Equal("my-feature", Git(work, "rev-parse --abbrev-ref HEAD").Single());

            // As the workspace does with the branch chosen in the switcher: check it out.
            var switcher = new BranchSelectionViewModel(repository, Observable.Return(true)) { DefaultSelection = BranchSelection.Head, AllowSelectingHead = true };
            switcher.RefreshBranches.ExecuteAsync().Wait();
            switcher.SelectBranch("master").Wait();
            repository.Checkout(switcher.SelectedBranch).Wait();

            Assert.Equal("master", Git(work, "rev-parse --abbrev-ref HEAD").Single());
        }

        [Fact]
        public void SyncPushesTheBranchsCommitsAndPullsTheirs()
        {
            // A bare origin with master pushed and its upstream set gives "work" a tracking
            // branch.
            var origin = AddOrigin();
            Git(work, "push -q -u origin master");
            // The second clone pushes "theirs" while "work" commits "mine", so each side has a
            // commit the other lacks.
            var other = Clone(origin, "other");
            File.WriteAllText(Path.Combine(other, "theirs.txt"), "theirs\n");
            Git(other, "add -A");
            Git(other, "commit -q -m theirs");
            Git(other, "push -q origin master");
            Write("mine.txt", "mine\n");
            Git(work, "add -A");
            Git(work, "commit -q -m mine");

            // Login always succeeds, so sync never waits for credentials.
            var hosts = Fake.Of<IRepositoryHosts>(("LogInToRepository", _ => Observable.Return(true)));
            var sync = new BranchSynchronizer(repository, hosts, Workspace(), usageTracker);
            sync.Branch = new OldBranchModel(Workspace()) { Name = "master", CanonicalName = "refs/heads/master" };
            // Enables the Synchronize command.
            sync.SetSynchronizeCommandCanExecute(Observable.Return(true));

            sync.Synchronize.ExecuteAsync().Wait();

            // Example: origin's log is mine, theirs, first with no merge commit, so the local
            // commit was placed on top of theirs, and theirs.txt reached the work tree.
            Assert.Equal(new[] { "mine", "theirs", "first" }, Git(origin, "log --format=%s master"));
            Assert.True(File.Exists(Path.Combine(work, "theirs.txt")));
        }

        [Fact]
        public void RepositorySettingsSaveTheRemoteAndIgnoredFiles()
        {
            var settings = new RepositoryOptionsViewModel(Workspace(), Fake.Of<IBrowser>(), Fake.Of<IDefaultGitConfigurationProvider>());
            // Loads the current settings before the test edits them.
            settings.RefreshSettings.ExecuteAsync().Wait();
            settings.GeneralSettingsViewModel.OriginUri = "https://example.com/me/work.git";
            settings.IgnoreSettingsViewModel.GitIgnore = "*.log";

            // OK writes the origin URL into the git config and the ignore text into .gitignore.
            settings.OkCommand.ExecuteAsync().Wait();

            Assert.Equal("https://example.com/me/work.git", Git(work, "remote get-url origin").Single());
            Assert.Equal("*.log", Read(".gitignore").Trim());
        }

        [Fact]
        public void RepositorySettingsSaveTheAttributesAndTheLfsPatterns()
        {
            var settings = new RepositoryOptionsViewModel(Workspace(), Fake.Of<IBrowser>(), Fake.Of<IDefaultGitConfigurationProvider>());
            settings.RefreshSettings.ExecuteAsync().Wait();
            settings.AttributesFileViewModel.GitAttributes = "*.txt text";
            // Attributes are saved and reloaded, so the LFS section starts from a file that
            // already holds "*.txt text".
            settings.OkCommand.ExecuteAsync().Wait();
            settings.RefreshSettings.ExecuteAsync().Wait();
            var lfs = settings.GitLfsSettingsViewModel;
            lfs.NewAttributeFilePattern = "*.psd";
            lfs.AddAttribute.ExecuteAsync().Wait();
            // The add command is disabled right after the pattern is added.
            Assert.False(lfs.AddAttribute.CanExecute(null));

            settings.OkCommand.ExecuteAsync().Wait();

            var attributes = Read(".gitattributes");
            Assert.Contains("*.txt text", attributes);
            // Both entries end up in the one .gitattributes: the earlier line and the LFS line for
            // *.psd.
            Assert.Contains("*.psd filter=lfs diff=lfs merge=lfs -text", attributes);
        }

        [Fact]
        public void DeleteCurrentBranchGoesBackToMasterAndAsksBeforeLosingCommits()
        {
            // "merged" points at master's commit, while "unmerged" gets one extra commit adding
            // b.txt.
            Git(work, "checkout -q -b merged");
            Git(work, "checkout -q -b unmerged");
            Write("b.txt", "b\n");
            Git(work, "add -A");
            Git(work, "commit -q -m unmerged");

            // The unmerged branch is kept when the question is answered with cancel.
            DeleteCurrentBranch();
            // The question was recorded and answered cancel, so the branch and HEAD stay where
            // they were.
            Assert.Contains(userErrors, e => e is UnmergedCommitsOnBranchUserError);
            Assert.Equal("unmerged", Git(work, "rev-parse --abbrev-ref HEAD").Single());

            Git(work, "checkout -q merged");
            // "merged" holds nothing beyond master, so it is deleted and HEAD moves to master.
            DeleteCurrentBranch();
            Assert.Equal("master", Git(work, "rev-parse --abbrev-ref HEAD").Single());
            Assert.Equal(new[] { "master", "unmerged" }, Git(work, "branch --format=%(refname:short)"));
        }

        void DeleteCurrentBranch()
        {
            // The head is read again first, so the menu item sees the branch checked out now
            // rather than when the model opened.
            var head = new HeadViewModel(repository.RefreshHead().Wait());
            var item = DeleteCurrentBranchMenuItem.Create(Workspace(("get_Head", _ => head)), gitClient);
            // The item must be enabled for the current branch before it runs.
            Assert.True(item.Command.CanExecute(null));
            item.Command.ExecuteAsync().Wait();
        }

        [Fact]
        public void PasswordPromptKeepsTheLoginForTheRemotesHostAndRetries()
        {
            var host = HostAddress.Create(new Uri("https://ghe.example.com/"));
            // The login cache sits on a blob cache under root, so the base class's folder delete
            // removes it.
            using (var shared = new SharedCache(new CacheTests.TempBlobCacheFactory(Path.Combine(root, "cache"))))
            {
                var logins = new GitHub.Cache.LoginCache(shared);
                // Every GetService call returns the login cache.
                var dialog = new PasswordDialogViewModel(Fake.Of<IServiceProvider>(("GetService", _ => logins)));
                // Replay plus Connect subscribes at once and keeps the answer, so the result is
                // still there when Wait reads it after OK.
                var answer = dialog.Show(new PasswordRequiredUserError(Fake.Of<IRepositoryModel>(("get_HostAddress", _ => host)))).Replay();
                answer.Connect();
                Assert.True(dialog.IsShowing);
                // The prompt shows the host name taken from the repository's HostAddress.
                Assert.Equal("ghe.example.com", dialog.Remote);
                dialog.Username = "monalisa";
                // OK stays disabled until a password is entered as well.
                Assert.False(dialog.OkCommand.CanExecute(null));
                dialog.Password = "hunter2";

                dialog.OkCommand.Execute(null);

                Assert.Equal(RecoveryOptionResult.RetryOperation, answer.Wait());
                Assert.False(dialog.IsShowing);
                // OK stores the login under the host and answers retry.
                Assert.Equal("hunter2", logins.GetLoginAsync(host).Wait().Password);
            }
        }

        [Fact]
        public void SourceListFiltersByNameSelectsAndItsMenuOpensTheGitShellAndRemovesTheRepository()
        {
            var tools = Path.Combine(root, "tools");
            Git(root, "init -q tools");
            var toolsModel = Open(tools);
            // Saving to the cache always succeeds, so Merge can complete.
            var tracked = new TrackedRepositories(Fake.Of<IRepositoryCache>(("SaveToCache", _ => Observable.Return(Unit.Default))));
            tracked.Merge(repository).Wait();
            tracked.Merge(toolsModel).Wait();
            string shellFolder = null;
            // StartDefaultShell records the folder it is given.
            var menu = new SourceListContextMenu(Fake.Of<IGitShellLauncher>(("StartDefaultShell", args => shellFolder = (string)args[0])), Fake.Of<IBrowser>(), tracked);
            var sourceList = new SourceListViewModel(tracked, menu, Fake.Of<ISharedCache>(), new GitHub.Cache.IAutoCompleteSourceCache[0]);

            sourceList.FilterText = "TOO";
            // Example: "TOO" matches "tools" but not "work", so matching ignores case. The filter
            // applies asynchronously, hence SpinUntil with a timeout.
            Assert.True(SpinWait.SpinUntil(() => sourceList.FilteredRepositories.Count == 1, TimeSpan.FromSeconds(5)));
            Assert.Equal("tools", sourceList.FilteredRepositories.Single().Name);
            sourceList.ClearFilterCommand.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => sourceList.FilteredRepositories.Count == 2, TimeSpan.FromSeconds(5)));
            Assert.True(sourceList.SelectRepository(toolsModel));
            Assert.Same(toolsModel, sourceList.SelectedRepository);

            menu.SelectedRepositoryViewModel = sourceList.SelectedRepositoryItem;
            menu.Items.Single(i => i.Name == "Open in Git Shell").Execute();
            // The launcher's path is compared without a trailing separator, and ?. makes a missing
            // call fail the assertion instead of throwing.
            Assert.Equal(tools, shellFolder?.TrimEnd(Path.DirectorySeparatorChar));
            menu.Items.Single(i => i.Name == "Remove").Execute();

            // Remove drops tools from the tracked list and from the source list's items.
            Assert.Equal(new[] { repository }, tracked.Repositories);
            Assert.Equal(new[] { "work" }, sourceList.Repositories.Select(r => r.Name));
        }

        [Fact]
        public void OpenInEditorListsTheCommittedSolutionFiles()
        {
            Directory.CreateDirectory(Path.Combine(work, "src"));
            // Example: App.sln and src/Lib.SLN are committed, and the upper-case extension still
            // counts. Lib.csproj is not a solution, and Uncommitted.sln exists only in the work
            // tree, so neither is listed.
            Write("App.sln", "");
            Write("src/Lib.SLN", "");
            Write("src/Lib.csproj", "");
            Git(work, "add -A");
            Git(work, "commit -q -m solutions");
            Write("Uncommitted.sln", "");
            // HEAD is read again so the model knows the commit whose files are listed.
            repository.RefreshHead().Wait();
            var launcher = Fake.Of<IExternalProgramLauncher>(("IsVisualStudioInstalled", _ => true));
            var openIn = new OpenInExistingProgramViewModel(launcher, new OperatingSystemFacade(new GitHubEnvironment(new OperatingSystemInfo()))) { Repository = repository };

            openIn.RefreshSolutions.ExecuteAsync().Wait();

            Assert.Equal(new[] { "App.sln", "src/Lib.SLN" }, openIn.AvailableSolutions.Select(s => s.RelativePath).OrderBy(p => p));
            // With two solutions found, a list to choose from is shown.
            Assert.True(openIn.ShowListSelector);
        }

        [Fact]
        public void MovedRepositoryIsFoundMissingThenLocatedOrRemoved()
        {
            // null means the check found no problem.
            Assert.Null(repository.CheckForCorruption().Wait());
            var moved = Path.Combine(root, "moved");
            Directory.Move(work, moved);
            // Moving the work tree makes the same check return a MissingRepositoryException.
            Assert.IsType<MissingRepositoryException>(repository.CheckForCorruption().Wait());

            // As the dashboard does with a missing repository: flag it and show the not-found view.
            repository.IsLostOnDisk = true;
            var tracked = new TrackedRepositories(Fake.Of<IRepositoryCache>(("SaveToCache", _ => Observable.Return(Unit.Default))));
            tracked.Merge(repository).Wait();
            var added = new List<string>();
            // AddRepositories records the paths it is given and completes.
            var sourceList = Fake.Of<ISourceList>(("AddRepositories", args => { added.AddRange((IEnumerable<string>)args[0]); return Observable.Return(Unit.Default); }));
            // The directory dialog always reports success with the moved folder.
            var windows = Fake.Of<IWindows>(("BrowseForDirectory", _ => new BrowseForDirectoryResult(true, moved)));
            var notFound = new RepositoryNotFoundViewModel(null, new Lazy<IOperatingSystem>(() => new OperatingSystemFacade(new GitHubEnvironment(new OperatingSystemInfo()))),
                new Lazy<IWindows>(() => windows), sourceList, tracked, Fake.Of<IShellViewModel>(("get_ShowSoftwareUpdate", _ => ReactiveCommand.Create()))) { Repository = repository };
            Assert.True(notFound.IsLostOnDisk);

            // Browse passes the folder picked in the dialog to the source list to be added.
            notFound.Browse.ExecuteAsync().Wait();
            Assert.Equal(new[] { moved }, added);

            notFound.Remove.Execute(null);
            // Remove drops the lost repository from the tracked list.
            Assert.Empty(tracked.Repositories);
        }

        // The workspace as the view models see it: this repository and git client, not busy, and a
        // head that is read again on request.
        IRepositoryViewModel Workspace(params (string, Func<object[], object>)[] members)
        {
            // The caller's members come first, so Fake's first-entry rule lets them replace Model,
            // GitClient or RefreshHead.
            return Fake.Of<IRepositoryViewModel>(members.Concat(new (string, Func<object[], object>)[]
            {
                ("get_Model", _ => repository),
                ("get_GitClient", _ => gitClient),
                ("RefreshHead", _ => repository.RefreshHead().Select(h => Unit.Default))
            }).ToArray());
        }

        NewCommitViewModel NewCommit(IRepositoryViewModel workspace)
        {
            // The commit form shares the test's git client and usage tracker; its other
            // collaborators answer only with defaults.
            var forklift = new CommittedFileForklift(gitClient, Fake.Of<IDiffViewModelFactory>());
            var commitCreator = new CommitCreator(usageTracker, forklift, Fake.Of<IHostAvatarProvider>(), Fake.Of<IInlineTextProvider>());
            return new NewCommitViewModel(workspace, Fake.Of<GitHub.UI.IAutoCompleteAdvisor>(), commitCreator, gitClient, usageTracker);
        }

        static ReactiveCommand<Unit> Command()
        {
            // A command that completes at once, used to fill the graph's commands that these tests
            // never run.
            return ReactiveCommand.CreateAsyncObservable(_ => Observable.Return(Unit.Default));
        }
    }
}
