/*
 * Builds a tree of empty .git folders under a unique temporary root, runs FindLocalRepositories on
 * it, and compares the flattened, sorted results. The finally block removes the tree even when the
 * assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using GitHub.IO;
using Xunit;

namespace GitHub.Tests
{
    // Finding local repositories (welcome wizard, scan): every repository below a folder is reported,
    // but a repository inside another one is not.
    public class LocalRepositorySearchTests
    {
        [Fact]
        public void FindsRepositoriesBelowAFolderButNotInsideThem()
        {
            var root = Path.Combine(Path.GetTempPath(), "repo-search-" + Guid.NewGuid().ToString("N"));
            try
            {
                foreach (var gitDirectory in new[] { "a/.git", "a/inner/.git", "b/c/.git", "b/c/d/e/.git", "f/g/h/.git" })
                {
                    Directory.CreateDirectory(Path.Combine(root, gitDirectory));
                }
                Directory.CreateDirectory(Path.Combine(root, "plain", "folder"));
                var os = new OperatingSystemFacade(new GitHubEnvironment(new OperatingSystemInfo()));

                var found = os.FindLocalRepositories(root).SelectMany(x => x).ToList().Wait();

                // Only a, b/c and f/g/h are expected: a/inner and b/c/d/e lie inside found
                // repositories, and plain/folder has no .git at all.
                Assert.Equal(new[] { "a", "b/c", "f/g/h" }.Select(p => Path.Combine(root, p)), found.OrderBy(p => p));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
