/*
 * Opens or creates LibGit2Sharp repositories at a path, refusing a null or empty path before
 * LibGit2Sharp sees it.
 */
using System.ComponentModel.Composition;
using LibGit2Sharp;

namespace GitHub
{
    [Export(typeof(IRepositoryFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RepositoryFactory : IRepositoryFactory
    {
        public IRepository CreateRepository(string path)
        {
            Ensure.ArgumentNotNullOrEmptyString(path, nameof(path));
            return new Repository(path);
        }

        public IRepository InitRepository(string path)
        {
            Ensure.ArgumentNotNullOrEmptyString(path, nameof(path));
            // Init makes the repository and returns its .git path, which is then opened.
            return new Repository(Repository.Init(path));
        }
    }
}
