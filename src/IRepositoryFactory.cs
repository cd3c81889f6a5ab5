using LibGit2Sharp;

namespace GitHub
{
    /// <summary>
    /// Opens and creates repositories through LibGit2Sharp. The caller disposes what it gets.
    /// </summary>
    public interface IRepositoryFactory
    {
        /// <summary>
        /// Opens the repository at its working directory or .git folder.
        /// </summary>
        IRepository CreateRepository(string path);

        /// <summary>
        /// Creates a repository whose working directory is the folder.
        /// </summary>
        IRepository InitRepository(string path);
    }
}
