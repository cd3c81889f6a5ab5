/*
 * Runs real git through GitShell inside a fresh repository under a unique temporary folder. The
 * constructor finds git through PortableGitManager and runs git init, Git() runs a command with a
 * fixed identity and blocks until it ends, and Dispose removes the whole folder. The tests check
 * standard output, clone progress turned into values, and how TryReparseProcessException turns
 * failing commands into specific exception types.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using GitHub.IO;
using GitHub.PortableGit.Helpers;
using Xunit;

namespace GitHub.Tests
{
    // Running git (host GIT): commands run in a working directory through the executor, with their
    // output, progress and failures; git is found by the portable Git manager (here on the PATH).
    public class GitShellTests : IDisposable
    {
        /// <summary>
        /// Prepended to commands that make commits, so they do not depend on the machine's git
        /// identity; the trailing space separates it from the arguments.
        /// </summary>
        const string identity = "-c user.name=Test -c user.email=test@example.com ";
        readonly string root = Path.Combine(Path.GetTempPath(), "git-shell-" + Guid.NewGuid().ToString("N"));
        readonly string repo;
        readonly GitShell shell;

        public GitShellTests()
        {
            repo = Path.Combine(root, "repo");
            Directory.CreateDirectory(repo);
            var os = new OperatingSystemFacade(new GitHubEnvironment(new OperatingSystemInfo()));
            shell = new GitShell(new PortableGitManager(os, new ProgramInfo(), new ZipFileArchive()));
            Git("init -q");
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        void Git(string arguments)
        {
            // Wait rethrows a failed command, so a broken setup step fails the test at that point.
            shell.Execute(identity + arguments, repo, false).Wait();
        }

        [Fact]
        public void GitRunsInTheWorkingDirectoryWithItsOutputAndCloneProgress()
        {
            File.WriteAllText(Path.Combine(repo, "a.txt"), "a");
            var status = shell.Execute("status --porcelain", repo, false);
            // TakeLast(1) waits for the process to end before Output is read, so the listing is
            // complete; the untracked file shows with the ?? status.
            Assert.Equal(new[] { "?? a.txt" }, status.TakeLast(1).SelectMany(_ => status.Output).ToList().Wait());

            Git("add a.txt");
            Git("commit -q -m first");
            // Clones from a file URL into root/copy. The first item carries the given text, git's
            // final "Receiving objects" line is expected to map to 70, and the stream ends at 100.
            var progress = shell.ExecuteProgress("clone --progress \"file://" + repo + "\" copy", "Cloning", root, 10).ToList().Wait();

            Assert.Equal("Cloning", progress.First().ProgressText);
            Assert.Contains(progress, p => p.ProgressText.StartsWith("Receiving objects: 100%", StringComparison.Ordinal) && p.ProgressValue == 70);
            Assert.Equal(100, progress.Last().ProgressValue);
            Assert.True(File.Exists(Path.Combine(root, "copy", "a.txt")));
        }

        [Fact]
        public void GitFailuresBecomeTheExceptionsForWhatWentWrong()
        {
            File.WriteAllText(Path.Combine(repo, "a.txt"), "base");
            Git("add a.txt");
            Git("commit -q -m base");
            Git("branch topic");
            // A second branch with the same name fails, and the failure is expected to be reparsed
            // into BranchAlreadyExistsException.
            Assert.Throws<BranchAlreadyExistsException>(() => shell.Execute("branch topic", repo, false).TryReparseProcessException().Wait());

            Git("checkout -q topic");
            File.WriteAllText(Path.Combine(repo, "a.txt"), "theirs");
            Git("commit -q -am theirs");
            Git("checkout -q -");
            File.WriteAllText(Path.Combine(repo, "a.txt"), "ours");
            Git("commit -q -am ours");
            // Both branches rewrote the only line of a.txt, so the merge conflicts; the identity
            // is given because a merge may commit.
            Assert.Throws<MergeConflictsGitException>(() => shell.Execute(identity + "merge topic", repo, false).TryReparseProcessException().Wait());

            // A failure the reparse does not recognise stays a ProcessException carrying the
            // non-zero exit code and git's message.
            var unknown = Assert.Throws<ProcessException>(() => shell.Execute("checkout no-such-branch", repo, false).TryReparseProcessException().Wait());
            Assert.NotEqual(0, unknown.ExitCode);
            Assert.Contains("no-such-branch", unknown.Message);
        }
    }
}
