using GitHub.Primitives;

namespace GitHub.Helpers
{
    /// <summary>
    /// Takes a path and determines if the path is a local repository or not.
    /// </summary>
    public interface IRepositoryDiscoverer
    {
        /// <summary>
        /// Takes a path of any type and returns the parent repo or null
        /// </summary>
        RepositoryLocation Discover(string path);
    }
}
