/*
 * Runs the workspace's git operations against temporary repositories that the base class seeds
 * with a.txt and b.txt, calling GitClient, repository connections and view models the way the UI
 * does. Results are checked against what the git command line reports for the same folders. Tests
 * that need a host go through SignInToPublicService, which writes the server's data file, starts
 * HostingServer, builds host caches under the temporary root and logs in. The server, shared cache
 * and hosts it returns are kept in fields so that Dispose can release them. The background-fetch
 * test swaps RxApp's task-pool scheduler for a faster one and restores it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using Caliburn.Micro;
using GitHub.Api;
using GitHub.Cache;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.Models;
using GitHub.Models.Repositories;
using GitHub.PortableGit.Helpers;
using GitHub.Primitives;
using GitHub.RepositoryConnections;
using GitHub.ViewModels;
using HostingService;
using Octokit;
using ReactiveUI;
using Xunit;

namespace GitHub.Tests
{
    // The repository workspace's git jobs on temporary repositories, through GitClient,
    // the repository model and its connections as the view models call them; a hosted repository
    // cloned, a local one published and a pull request opened from it with the
    // stand-in host.
    public class GitLayerTests : TemporaryRepositories
    {
        /// <summary>
        /// Set only by SignedInHost; one test disposes and nulls it partway through, so the
        /// null-conditional in Dispose skips it rather than disposing twice.
        /// </summary>
        HostingServer server;
        SharedCache sharedCache;
        RepositoryHosts hosts;

        /// <summary>
        /// The initial commit's files as (path, content) pairs; later expectations such as the
        /// "-two" diff line and "one\ntwo\nthree\n" at HEAD depend on this text.
        /// </summary>
        public GitLayerTests() : base(("a.txt", "one\ntwo\nthree\n"), ("b.txt", "b\n"))
        {
        }

        /// <summary>
        /// The server and cache were opened on folders under the temporary root, so they are
        /// released before the base class's own cleanup runs.
        /// </summary>
        public override void Dispose()
        {
            server?.Dispose();
            sharedCache?.Dispose();
            base.Dispose();
        }

        [Fact]
        public void UncommittedChangesAreLoadedWithTheirKind()
        {
            Write("a.txt", "one\nTWO\nthree\n");
            File.Delete(Path.Combine(work, "b.txt"));
            Write("dir/c.txt", "c\n");

            // Wait blocks until the observable completes and returns its last value, here the
            // whole file list.
            var files = gitClient.LoadFilesInWorkingDirectory(repository).Wait();

            // A modified file's ChangeType renders as empty, hence the trailing space in "a.txt ";
            // the untracked file inside a new folder is listed by its own path, not by the folder.
            Assert.Equal(new[] { "a.txt ", "b.txt deleted", "dir/c.txt new" },
                files.Select(f => f.RelativePath + " " + f.ChangeType));
        }

        [Fact]
        public void CommitTakesOnlyTheSelectedFilesAndLines()
        {
            Write("a.txt", "one\nTWO\nthree\nfour\n");
            Write("b.txt", "b changed\n");

            // A whole-file stageable for b.txt only, so a.txt's working change stays out of this
            // commit.
            var files = new IStageable[] { new FileToStage("b.txt", null) };
            repository.CreateExclusiveConnection(conn => conn.Commit(files, "only b")).Wait();
            // Show appends the final newline that the line-split git output drops, so it can be
            // compared with file text.
            Assert.Equal("b changed\n", Show("HEAD:b.txt"));
            Assert.Equal("one\ntwo\nthree\n", Show("HEAD:a.txt"));

            // Of a's change only the added last line is selected; "two" stays as it was.
            // (The text diff as DiffModelFactory makes it; the factory itself needs WPF, which Mono lacks.)
            var file = new UncommittedFile(repository, "a.txt", "");
            // The working-tree diff for a.txt, parsed as one unified diff section whose lines
            // become the diff model's lines.
            var parsed = DiffParser.ParseUnifiedDiffSection(gitClient.LoadDiffLinesForFile(file).Wait().ToList(), "a.txt");
            // TextFileDiff is looked up by name in FileDiff's assembly and built through
            // reflection, with the file and the parsed lines as constructor arguments.
            var diff = (ITextFileDiff)Activator.CreateInstance(typeof(FileDiff).Assembly.GetType("GitHub.Models.TextFileDiff"), file, parsed.IsTextualDiff.Lines);
            // Only this added line is included; the removed "two" and added "TWO" lines stay
            // excluded, so HEAD keeps "two".
            diff.Lines.Single(l => l.Style == DiffLineStyle.Added && l.Text == "four").Include = true;
            var partial = new IStageable[] { new PartialFileToStage(diff) };
            repository.CreateExclusiveConnection(conn => conn.Commit(partial, "a's last line")).Wait();

            Assert.Equal("one\ntwo\nthree\nfour\n", Show("HEAD:a.txt"));
            // Partial staging changes only the commit: the working file still holds both the TWO
            // edit and the new line.
            Assert.Equal("one\nTWO\nthree\nfour\n", Read("a.txt"));
            Assert.Equal("a's last line", Git(work, "log -1 --format=%s").Single());
        }

        [Fact]
        public void DiscardedChangesComeBackWhenUndone()
        {
            Write("a.txt", "changed\n");
            Write("new.txt", "new\n");
            // The loaded files are view models here, which is what gives them the backup methods.
            var files = gitClient.LoadFilesInWorkingDirectory(repository).Wait().Cast<UncommittedFileViewModel>().ToList();

            // As the files' context menu does: back the file up, discard, and on undo restore it.
            var backups = files.Select(f => f.CreateBackup().Wait()).ToList();
            // Every backup is taken before any discard, because discarding changes the files the
            // backups would read.
            foreach (var file in files)
                gitClient.DiscardChanges(repository, file.Model).Wait();

            // Backups are matched to files by index, so both lists must keep the same order.
            for (var i = 0; i < files.Count; i++)
                files[i].ApplyBackup(backups[i]).Wait();
            Assert.Equal("changed\n", Read("a.txt"));
            Assert.Equal("new\n", Read("new.txt"));
        }

        [Fact]
        public void IgnoredFileAndExtensionLeaveTheChanges()
        {
            Write("secret.txt", "s\n");
            Write("logs/x.log", "x\n");
            Write("y.log", "y\n");

            gitClient.AddIgnore(repository, "secret.txt").Wait();
            gitClient.AddIgnore(repository, "*.log").Wait();
            // Both patterns hide their files, and the newly written .gitignore is itself the only
            // change left.
            Assert.Equal(new[] { ".gitignore" }, gitClient.LoadFilesInWorkingDirectory(repository).Wait().Select(f => f.RelativePath));
            // Patterns are joined with Environment.NewLine and the file has no trailing line
            // break.
            Assert.Equal("secret.txt" + Environment.NewLine + "*.log", Read(".gitignore"));

            gitClient.RemoveIgnore(repository, "*.log").Wait();
            // Removing "*.log" brings back both the nested and the top-level log file, while
            // secret.txt stays ignored.
            Assert.Equal(new[] { ".gitignore", "logs/x.log", "y.log" }, gitClient.LoadFilesInWorkingDirectory(repository).Wait().Select(f => f.RelativePath));
        }

        [Fact]
        public void RevertUndoesAnOlderCommit()
        {
            Write("a.txt", "one\ntwo\nthree\nfour\n");
            Git(work, "commit -q -am second");
            Write("b.txt", "b2\n");
            Git(work, "commit -q -am third");
            // HEAD~1 is "second"; its commit is read through a concurrent connection and then
            // handed to RevertCommit.
            gitClient.RevertCommit(repository, repository.CreateConcurrentConnection(c => c.GetCommit(new Sha(Git(work, "rev-parse HEAD~1").Single()))).Wait()).Wait();
            // Only the revert of "second" is applied: a.txt loses "four" while third's b.txt
            // change remains.
            Assert.Equal("one\ntwo\nthree\n", Read("a.txt"));
            Assert.Equal("b2\n", Read("b.txt"));
            Assert.StartsWith("Revert \"second\"", Git(work, "log -1 --format=%s").Single());
        }

        // A revert that conflicts stops as a merge does: it fails as a merge conflict (which the workspace's
        // revert hands to its merge-failed step), the conflicted file is listed, and the revert's message is
        // the merge message that step puts in the commit form. (The workspace itself needs WPF.)
        [Fact]
        public void ConflictingRevertStopsAsAMergeWithTheRevertsMessage()
        {
            Write("a.txt", "one\ntwo\nthree\nfour\n");
            Git(work, "commit -q -am second");
            Write("a.txt", "one\ntwo\nthree\nFOUR\n");
            Git(work, "commit -q -am third");
            // "second" added the line "four" and "third" rewrote it as "FOUR", so reverting
            // "second" conflicts on that line.
            var second = repository.CreateConcurrentConnection(c => c.GetCommit(new Sha(Git(work, "rev-parse HEAD~1").Single()))).Wait();

            Assert.Throws<MergeConflictsGitException>(() => gitClient.RevertCommit(repository, second).Wait());

            Assert.True(gitClient.IsMerging(repository).Wait());
            Assert.StartsWith("Revert \"second\"", gitClient.GetMergeMessage(repository).Wait());
            Assert.Contains("a.txt", gitClient.LoadFilesInWorkingDirectory(repository).Wait().Select(f => f.RelativePath));
        }

        [Fact]
        public void HistoryShowsACommitsFilesAndDiff()
        {
            Write("a.txt", "one\n2\nthree\n");
            Write("c.txt", "c\n");
            Git(work, "add -A");
            Git(work, "commit -q -m second");

            // The default filter with a limit of 10; commits come back newest first.
            var commits = repository.CreateConcurrentConnection(c => c.FilterCommits(new CommitFilter(), 10)).Wait();
            Assert.Equal(new[] { "second", "first" }, commits.Select(c => c.Message.Summary));

            var files = gitClient.LoadFiles(commits[0], repository).Wait();
            // In a commit's file list a new file's kind is "added", while the working-directory
            // list calls it "new"; a modified file again renders empty.
            Assert.Equal(new[] { "a.txt ", "c.txt added" }, files.Select(f => f.RelativeFilePath + " " + f.ChangeType));
            var diff = gitClient.LoadDiffLinesForFile(files[0]).Wait();
            Assert.Contains("-two", diff);
            Assert.Contains("+2", diff);
            // The first commit's first file is all additions, so its diff contains "+one".
            Assert.Contains("+one", gitClient.LoadDiffLinesForFile(gitClient.LoadFiles(commits[1], repository).Wait()[0]).Wait());
        }

        [Fact]
        public void BranchIsCreatedSwitchedToPublishedAndDeleted()
        {
            var origin = AddOrigin();
            // As the new-branch popup does: create it from master, then check it out.
            var feature = repository.CreateConcurrentConnection(c => c.CreateBranch("feature", "master").Select(b => new BranchModel(b, null, false))).Wait();
            var head = repository.Checkout(feature).Wait();
            Assert.Equal("feature", head.Branch.Name);

            gitClient.PushBranchToRemote(repository, "feature").Wait();
            // Git returns output lines, so both sides compare as line sequences.
            Assert.Equal(Git(work, "rev-parse HEAD"), Git(origin, "rev-parse feature"));
            var tracked = gitClient.GetTrackingBranch(repository, gitClient.GetBranch(repository, null, "feature").Wait()).Wait();
            // The pushed branch now tracks origin's copy, which is what DeleteBranchFromRemote is
            // given below.
            Assert.Equal("refs/remotes/origin/feature", tracked.CanonicalName);

            // master is checked out first because git refuses to delete the branch that is checked
            // out.
            gitClient.CheckoutBranch(repository, "master").Wait();
            gitClient.DeleteBranchFromRemote(repository, tracked).Wait();
            gitClient.DeleteBranch(repository, "feature").Wait();
            // No output lines means the branch is gone from origin.
            Assert.Empty(Git(origin, "branch --list feature"));
            Assert.Equal(new[] { "master" }, gitClient.LoadBranchesForRepo(repository).Wait().Select(b => b.Name));
        }

        [Fact]
        public void UnmergedBranchIsRefusedUntilMerged()
        {
            Git(work, "checkout -q -b wip");
            Write("w.txt", "w\n");
            Git(work, "add -A");
            Git(work, "commit -q -m wip");
            Git(work, "checkout -q master");

            // Deleting the current branch asks IsMerged first and refuses an unmerged one.
            Assert.False(repository.CreateConcurrentConnection(c => c.IsMerged("wip", "master")).Wait());
            repository.CreateExclusiveConnection(c => c.MergeBranch("wip")).Wait();
            Assert.True(repository.CreateConcurrentConnection(c => c.IsMerged("wip", "master")).Wait());
        }

        [Fact]
        public void SyncRebasesOntoTheRemoteThenPushes()
        {
            var origin = AddOrigin();
            // Origin gets master before it is cloned, so the other clone starts from the same
            // history.
            gitClient.PushBranchToRemote(repository, "master").Wait();
            var other = Clone(origin, "other");
            File.WriteAllText(Path.Combine(other, "theirs.txt"), "theirs\n");
            Git(other, "add -A");
            Git(other, "commit -q -m theirs");
            Git(other, "push -q origin master");
            Write("mine.txt", "mine\n");
            Git(work, "add -A");
            Git(work, "commit -q -m mine");

            Sync();

            // Rebase puts "mine" on top of "theirs", so origin's history is linear with no merge
            // commit.
            Assert.Equal(new[] { "mine", "theirs", "first" }, Git(origin, "log --format=%s master"));
            Assert.Equal(Git(work, "rev-parse HEAD"), Git(origin, "rev-parse master"));
        }

        [Fact]
        public void SyncConflictEndsInAMergeThatCanBeAborted()
        {
            var origin = AddOrigin();
            gitClient.PushBranchToRemote(repository, "master").Wait();
            var other = Clone(origin, "other");
            File.WriteAllText(Path.Combine(other, "a.txt"), "theirs\n");
            Git(other, "commit -q -am theirs");
            Git(other, "push -q origin master");
            Write("a.txt", "mine\n");
            Git(work, "commit -q -am mine");

            // Both sides rewrote a.txt entirely, so the sync's pull conflicts and the error comes
            // out of Wait.
            Assert.Throws<MergeConflictsGitException>(() => Sync());
            Assert.True(gitClient.IsMerging(repository).Wait());

            repository.CreateExclusiveConnection(c => c.AbortMerge()).Wait();
            Assert.False(gitClient.IsMerging(repository).Wait());
            // Aborting returns a.txt to the local commit's text.
            Assert.Equal("mine\n", Read("a.txt"));
        }

        [Fact]
        public void ConflictedMergeIsInProgressWithGitsMergeMessage()
        {
            Git(work, "checkout -q -b other");
            Write("a.txt", "theirs\n");
            Git(work, "commit -q -am theirs");
            Git(work, "checkout -q master");
            Write("a.txt", "mine\n");
            Git(work, "commit -q -am mine");
            Assert.False(gitClient.IsMerging(repository).Wait());

            // The merge exits with a conflict; Catch turns that error into a null result so Wait
            // does not throw.
            shell.Execute("merge other", work, false).Output.ToList().Catch(Observable.Return<IList<string>>(null)).Wait();

            Assert.True(gitClient.IsMerging(repository).Wait());
            // GetMergeMessage returns MERGE_MSG's content unchanged.
            Assert.Equal(File.ReadAllText(Path.Combine(work, ".git", "MERGE_MSG")), gitClient.GetMergeMessage(repository).Wait());
            Assert.StartsWith("Merge branch 'other'", gitClient.GetMergeMessage(repository).Wait());
        }

        [Fact]
        public void BackgroundFetchBringsTheRemotesNewCommit()
        {
            var origin = AddOrigin();
            Git(work, "push -q -u origin master");
            var other = Clone(origin, "other");
            File.WriteAllText(Path.Combine(other, "theirs.txt"), "theirs\n");
            Git(other, "add -A");
            Git(other, "commit -q -m theirs");
            Git(other, "push -q origin master");
            ((RepositoryModel)repository).CloneUrl = new UriString(origin);

            // Its five-minute wait passes in a tenth of a second.
            var taskpool = RxApp.TaskpoolScheduler;
            // RxApp's scheduler is global, so it is restored in the finally even when the wait
            // times out.
            RxApp.TaskpoolScheduler = new HurriedScheduler();
            try
            {
                // Take(1) waits for the fetcher's first result, and Timeout bounds that wait at 30
                // seconds.
                new BackgroundFetcher().StartAutomaticFetching(repository).Take(1).Timeout(TimeSpan.FromSeconds(30)).Wait();
            }
            finally
            {
                RxApp.TaskpoolScheduler = taskpool;
            }

            Assert.Equal(Git(other, "rev-parse HEAD"), Git(work, "rev-parse origin/master"));
            // The local branch moves too, not only origin/master, so the fetch also brings HEAD
            // forward.
            Assert.Equal(Git(other, "rev-parse HEAD"), Git(work, "rev-parse HEAD"));
        }

        [Fact]
        public void HostedRepositoryIsClonedFromTheHost()
        {
            var host = SignedInHost();
            // A repository named "code" under "octo", created through the signed-in host's API
            // client.
            var hosted = host.ApiClient.CreateRepository(new GitHubRepository("code", null, false, true, true, true), "octo", true).Wait();
            var seed = Clone(hosted.CloneUrl, "seed");
            File.WriteAllText(Path.Combine(seed, "readme.txt"), "hello\n");
            Git(seed, "add -A");
            Git(seed, "commit -q -m hello");
            // The seeded account's name and password are put into the URL, because the seed
            // clone's own origin carries none.
            Git(seed, "push -q \"" + hosted.CloneUrl.Replace("http://", "http://octo:secret@") + "\" HEAD:master");

            // As the dashboard does for a clone link: the host for the URL, the repository from its API, then Clone.
            var cloneUrl = new UriString(hosted.CloneUrl);
            // The clone URL resolves to the same signed-in host instance, not to a new one.
            Assert.Same(host, hosts.GetHostForUrl(cloneUrl));
            var model = repositories.CreateInstance(host.ApiClient.GetRepository(cloneUrl).Wait(), host);
            model.Clone(Path.Combine(root, "clones"), null, null).Wait();

            // The clone lands in a folder named after the repository under the given parent.
            var clone = Path.Combine(root, "clones", "code");
            Assert.Equal("hello\n", File.ReadAllText(Path.Combine(clone, "readme.txt")));
            // The remote keeps the plain clone URL without credentials.
            Assert.Equal(new[] { hosted.CloneUrl }, Git(clone, "remote get-url origin"));
            Assert.Equal(Git(seed, "rev-parse HEAD"), Git(clone, "rev-parse HEAD"));
        }

        // A fork cloned as the dashboard does gets the repository it was forked from as a remote named after
        // that one's owner, and lists the open pull requests of both.
        [Fact]
        public void ForkIsClonedWithItsUpstreamAndListsTheOpenPullRequestsOfBoth()
        {
            // "octo/tool" is a fork of "hubot/tool"; pull request 1 is inside the fork, while pull
            // request 2 targets the upstream from the fork's "fix" branch.
            var host = SignedInHost(data =>
            {
                data.Repositories.Add(new RepositoryRecord { Owner = "hubot", Name = "tool" });
                data.Repositories.Add(new RepositoryRecord { Owner = "octo", Name = "tool", Parent = "hubot/tool" });
                data.PullRequests.Add(new PullRequestRecord { Number = 1, Repository = "octo/tool", HeadRepository = "octo/tool", Head = "feature", Base = "master" });
                data.PullRequests.Add(new PullRequestRecord { Number = 2, Repository = "hubot/tool", HeadRepository = "octo/tool", Head = "fix", Base = "master" });
            });
            // Repository URLs on the server are its base address plus "owner/name.git".
            var cloneUrl = new UriString(new Uri(server.BaseUri, "octo/tool.git").ToString());
            var fork = repositories.CreateInstance(host.ApiClient.GetRepository(cloneUrl).Wait(), host);
            fork.Clone(Path.Combine(root, "clones"), null, null).Wait();

            Assert.Equal(new[] { new Uri(server.BaseUri, "hubot/tool.git").ToString() }, Git(Path.Combine(root, "clones", "tool"), "remote get-url hubot"));
            Assert.Equal("master", fork.UpstreamDefaultBranch);
            // Fake.Of takes member names with their bodies; "get_Create" is the Create property's
            // getter, here a command that yields a null pull request.
            var newPullRequest = Fake.Of<INewPullRequestViewModel>(
                ("get_Create", _ => ReactiveCommand.CreateAsyncObservable(__ => Observable.Return<PullRequest>(null))));
            new PullRequestViewModel(fork, newPullRequest).RefreshOpenPullRequests().Wait();
            // Sorted, so the check does not depend on the order in which the two repositories'
            // lists arrive.
            Assert.Equal(new[] { "1 feature", "2 fix" }, fork.OpenPullRequests.Select(p => p.Id + " " + p.CompareBranch).OrderBy(x => x));
        }

        // Publish from the publish form: the name is made safe, the repository is created for the
        // signed-in account, the current branch is pushed there, and the form is cleared.
        [Fact]
        public void LocalRepositoryIsPublishedToTheHostUnderItsSafeName()
        {
            var host = SignedInToPush();
            var branch = new OldBranchModel(Fake.Of<IRepositoryViewModel>()) { Name = "master" };
            // The fake workspace answers only what publishing reads: the model, the popup command,
            // the current branch and the history's commit list.
            var workspace = Fake.Of<IRepositoryViewModel>(("get_Model", _ => repository), ("get_HidePopups", _ => ReactiveCommand.Create()),
                ("get_Branches", _ => Fake.Of<IBranchesViewModel>(("get_CurrentBranch", __ => branch))),
                ("get_History", _ => Fake.Of<IHistoryViewModel>(("get_Commits", __ => new CommitListViewModel()))));
            var form = new PublishToHostViewModel(workspace, host, Fake.Of<IBrowser>());

            form.RepositoryName = "my work";
            // The space in "my work" is replaced with a hyphen, and the form warns about the new
            // name.
            Assert.Equal("Will be published as my-work", form.RepositoryNameWarningText);
            form.PublishRepository.ExecuteAsync().Wait();

            // The server keeps each hosted repository as "repositories/owner/name.git" under its
            // data folder.
            var bare = Path.Combine(root, "server", "repositories", "octo", "my-work.git");
            Assert.Equal(Git(work, "rev-parse HEAD"), Git(bare, "rev-parse master"));
            Assert.Equal(new[] { new Uri(server.BaseUri, "octo/my-work.git").ToString() }, Git(work, "remote get-url origin"));
            // After publishing, the repository's host is the same signed-in host instance.
            Assert.Same(host, repository.RepositoryHost);
            Assert.Null(form.RepositoryName);
        }

        [Fact]
        public void PullRequestIsCreatedForTheBranchAfterPushingIt()
        {
            var host = Published();
            var nothing = Fake.Of<IRepositoryViewModel>();
            Git(work, "checkout -q -b feature");
            Write("f.txt", "f\n");
            Git(work, "add -A");
            Git(work, "commit -q -m feature");
            // The branch was made with the git command line, so the model's head is refreshed
            // before the view models read it.
            repository.RefreshHead().Wait();

            // As the workspace builds it: its sync command for the current branch and its base-branch chooser.
            var sync = new BranchSynchronizer(repository, hosts, nothing, usageTracker) { Branch = new OldBranchModel(nothing) { Name = "feature" } };
            // The sync command can run only while the repository has a remote.
            sync.SetSynchronizeCommandCanExecute(repository.WhenAny(x => x.HasRemote, x => x.Value));
            var baseSelector = new BranchSelectionViewModel(repository, Observable.Return(true));
            var newPullRequest = new NewPullRequestViewModel(repository, gitClient, Fake.Of<IInlineTextProvider>(),
                Observable.Return(false), sync.Synchronize, baseSelector, Fake.Of<IBrowser>(), usageTracker);
            baseSelector.RefreshBranches.ExecuteAsync().Wait();
            newPullRequest.Title = "Add f";
            // Create becomes executable only after the branches load and the title is set, which
            // happens asynchronously, so the test polls for up to ten seconds.
            Assert.True(SpinWait.SpinUntil(() => newPullRequest.Create.CanExecute(null), TimeSpan.FromSeconds(10)));
            // The feature branch is not pushed yet, so creating will sync it first.
            Assert.True(newPullRequest.ShowWillSyncText);

            newPullRequest.Create.ExecuteAsync().Wait();
            // Once the branch is pushed there is nothing left to sync, so the notice goes.
            repository.RefreshHead().Wait();
            Assert.True(SpinWait.SpinUntil(() => !newPullRequest.ShowWillSyncText, TimeSpan.FromSeconds(10)));

            // The server records the new pull request in its data file, which is read back here.
            var pullRequest = ServiceData.Load(Path.Combine(root, "server", "data.json")).PullRequests.Single();
            Assert.Equal(new[] { "octo/work", "octo/work", "feature", "master", "Add f" },
                new[] { pullRequest.Repository, pullRequest.HeadRepository, pullRequest.Head, pullRequest.Base, pullRequest.Title });
            // The synchronize step pushed the feature branch to the hosted bare repository.
            Assert.Equal(Git(work, "rev-parse HEAD"), Git(Path.Combine(root, "server", "repositories", "octo", "work.git"), "rev-parse feature"));
        }

        // Prefetch the @mention suggestions: selecting a hosted repository in the source list fetches
        // who can be mentioned there into the host's cache, which answers later even without the server.
        [Fact]
        public void SelectingAHostedRepositoryPrefetchesWhoCanBeMentioned()
        {
            var host = Published();
            // The repository cache fake's SaveToCache completes at once with Unit, so merging the
            // repository writes nothing.
            var tracked = new TrackedRepositories(Fake.Of<IRepositoryCache>(("SaveToCache", _ => Observable.Return(System.Reactive.Unit.Default))));
            tracked.Merge(repository).Wait();
            var menu = new SourceListContextMenu(Fake.Of<IGitShellLauncher>(), Fake.Of<IBrowser>(), tracked);
            // MentionsCache is the only suggestion source passed in, so it is the one that
            // prefetches.
            var sourceList = new SourceListViewModel(tracked, menu, Fake.Of<ISharedCache>(), new IAutoCompleteSourceCache[] { new MentionsCache() });

            Assert.True(sourceList.SelectRepository(repository));

            // Members are cached under "owner/name:members" in the host's local-machine cache,
            // written in the background.
            Assert.True(SpinWait.SpinUntil(() => host.Cache.LocalMachine.GetAllKeys().Wait().Contains("octo/work:members"), TimeSpan.FromSeconds(10)));
            // The server is stopped, and its field cleared so Dispose skips it, to show the answer
            // below comes from the cache.
            server.Dispose();
            server = null;
            // A new MentionsCache still finds "octo" through the host's cache.
            Assert.Equal(new[] { "octo" }, new MentionsCache().RetrieveUsers(repository).Wait().Select(user => user.Name));
        }

        // The work repository published to the signed-in public service as octo/work.
        IRepositoryHost Published()
        {
            var host = SignedInToPush();
            // As the publish popup does: the current branch, a new repository for the signed-in user.
            var branch = new OldBranchModel(Fake.Of<IRepositoryViewModel>()) { Name = "master" };
            // The repository "work" is created for the host's user and the given master branch is
            // pushed to it.
            repository.PublishToHost(host, branch, new GitHubRepository("work", "d", false, true, true, true), host.User).Wait();
            return host;
        }

        IRepositoryHost SignedInToPush()
        {
            var host = SignedInHost();
            // git asks the program's credential helper for the signed-in account; here a helper gives it.
            Git(work, "config credential.helper \"!f() { echo username=octo; echo password=secret; }; f\"");
            return host;
        }

        IRepositoryHost SignedInHost(Action<ServiceData> seed = null)
        {
            // The fields are filled here so Dispose releases the server and cache.
            var started = SignInToPublicService(root, seed);
            server = started.Server;
            sharedCache = started.Cache;
            hosts = started.Hosts;
            // The public service's host, already logged in.
            return hosts.GitHubHost;
        }

        // The public service (the stand-in at GITHUB_HOST_URL, ./test.sh sets it) with its data in the
        // folder's "server" (with what seed adds), and the program's hosts with their caches in its "caches",
        // signed in to as octo.
        internal static (HostingServer Server, SharedCache Cache, RepositoryHosts Hosts) SignInToPublicService(string root, Action<ServiceData> seed = null)
        {
            var folder = Path.Combine(root, "server");
            Directory.CreateDirectory(folder);
            // Only one user, "octo", is seeded; seed may then add repositories and pull requests
            // before the data is saved.
            var data = new ServiceData();
            data.Users.Add(new UserRecord { Login = "octo", Password = "secret", Email = "octo@example.com" });
            seed?.Invoke(data);
            data.Save(Path.Combine(folder, "data.json"));
            // The server listens on the port of the public service's address, so the program's
            // default host reaches it.
            var server = new HostingServer(folder, HostAddress.GitHubDotComHostAddress.WebUri.Port);
            server.Start();
            // The host caches are temporary blob caches under "caches" in the same root, built as
            // CacheTests does.
            var blobCaches = new CacheTests.TempBlobCacheFactory(Path.Combine(root, "caches"));
            var sharedCache = new SharedCache(blobCaches);
            var loginCache = new LoginCache(sharedCache);
            var hosts = new RepositoryHosts(new RepositoryHostFactory(new ApiClientFactory(), new HostCacheFactory(blobCaches), loginCache, null), sharedCache, loginCache);
            // A failed login stops the test here rather than in a later call.
            Assert.Equal(AuthenticationResult.Success, hosts.GitHubHost.LogIn("octo", "secret").Wait());
            return (server, sharedCache, hosts);
        }

        // As the sync button does: pull with rebase (a conflict aborts it and merges), then push.
        void Sync()
        {
            // Concat starts the push only after the pull completes; if the pull fails, the push is
            // skipped and the error comes out of Wait.
            repository.CreateExclusiveConnection(conn => conn.SyncPull("master", PullStrategy.Rebase)
                .Concat(conn.PushBranchToRemote("master"))).Wait();
        }

        string Show(string objectName)
        {
            // Git returns lines without terminators, so they are rejoined with "\n" and the last
            // newline is restored.
            return string.Join("\n", Git(work, "show " + objectName)) + "\n";
        }

        // The task pool with every delay made 3000 times shorter.
        class HurriedScheduler : IScheduler
        {
            public DateTimeOffset Now { get { return TaskPoolScheduler.Default.Now; } }

            public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
            {
                // The action is given this scheduler, not the task pool, so anything it schedules
                // is hurried as well.
                return TaskPoolScheduler.Default.Schedule(state, (_, s) => action(this, s));
            }

            public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
            {
                // Ticks divided by 3000: the fetcher's five minutes (300 s) become 0.1 s.
                return TaskPoolScheduler.Default.Schedule(state, TimeSpan.FromTicks(dueTime.Ticks / 3000), (_, s) => action(this, s));
            }

            public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
            {
                // An absolute time becomes a delay from now, which the relative overload then
                // shortens.
                return Schedule(state, dueTime - Now, action);
            }
        }
    }
}
