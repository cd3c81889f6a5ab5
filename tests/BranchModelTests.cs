/*
 * Builds a throwaway git repository with one empty commit and two remote-tracking refs pointing at
 * it, then checks how BranchModel names each ref when "upstream" is given as the upstream remote.
 * It also checks that the tip SHA is the commit's and that the two models are not equal. The
 * finally block removes the temporary folder even when an assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using GitHub.Models;
using LibGit2Sharp;
using Xunit;

namespace GitHub.Tests
{
    // Branch lists: a branch's display name drops "origin/" but keeps another upstream's name.
    public class BranchModelTests
    {
        [Fact]
        public void RemoteBranchNamesShowWithoutOriginButWithTheUpstreamRemote()
        {
            // A fresh GUID-named folder under the temp path keeps repeated or parallel runs from
            // sharing one repository.
            var path = Path.Combine(Path.GetTempPath(), "branch-model-" + Guid.NewGuid().ToString("N"));
            try
            {
                Repository.Init(path);
                using (var repo = new Repository(path))
                {
                    var me = new Signature("Test", "test@example.com", DateTimeOffset.Now);
                    // AllowEmptyCommit lets the commit be made with nothing staged, so both refs
                    // have a real commit to point at.
                    var commit = repo.Commit("first", me, me, new CommitOptions { AllowEmptyCommit = true });
                    repo.Network.Remotes.Add("origin", "https://example.com/me/repo.git");
                    repo.Network.Remotes.Add("upstream", "https://example.com/them/repo.git");
                    // The refs are written directly, so nothing is fetched and the remote URLs are
                    // never contacted.
                    repo.Refs.Add("refs/remotes/origin/feature", commit.Id);
                    repo.Refs.Add("refs/remotes/upstream/feature", commit.Id);

                    // Both models get "upstream" as the second argument, so the two branches
                    // differ only in the remote they come from.
                    var origin = new BranchModel(repo.Branches["origin/feature"], "upstream", false);
                    var upstream = new BranchModel(repo.Branches["upstream/feature"], "upstream", false);

                    Assert.Equal("feature", origin.DisplayName);
                    Assert.Equal("upstream/feature", upstream.DisplayName);
                    Assert.Equal(commit.Sha, origin.TipSha.FullSha);
                    Assert.NotEqual<IBranchModel>(origin, upstream);
                }
            }
            finally
            {
                if (Directory.Exists(path))
                {
                    // Git can leave object files read-only; resetting their attributes first lets
                    // Directory.Delete remove them on Windows.
                    foreach (var f in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                        File.SetAttributes(f, FileAttributes.Normal);
                    Directory.Delete(path, true);
                }
            }
        }
    }
}
