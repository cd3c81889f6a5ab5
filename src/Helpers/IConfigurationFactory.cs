using LibGit2Sharp;

namespace GitHub.Helpers
{
    public interface IConfigurationFactory
    {
        /// <summary>
        /// The git configuration outside any repository: the user's (Global) and that of the git
        /// the program runs (System). The caller disposes it.
        /// </summary>
        Configuration CreateGlobalConfiguration();
    }
}
