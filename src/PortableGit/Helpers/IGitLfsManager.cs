namespace GitHub.PortableGit.Helpers
{
    public interface IGitLfsManager
    {
        /// <summary>
        /// The folder holding git-lfs, or null when it is not installed.
        /// </summary>
        string GetGitLfsDestinationDirectory();
    }
}
