/*
 * Maps a filesystem path to a RepositoryLocation through LibGit2Sharp. It falls back to
 * RepositoryLocation.Unknown when the path is not a valid repository or LibGit2Sharp throws.
 */
using System.ComponentModel.Composition;
using GitHub.Primitives;
using LibGit2Sharp;

namespace GitHub.Helpers
{
    [Export(typeof(IRepositoryDiscoverer))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RepositoryDiscoverer : IRepositoryDiscoverer
    {
        public RepositoryLocation Discover(string path)
        {
            try
            {
                return Repository.IsValid(path)
                    ? RepositoryLocation.Resolve(path)
                    : RepositoryLocation.Unknown;
            }
            catch (LibGit2SharpException)
            {
                return RepositoryLocation.Unknown;
            }
        }
    }
}
