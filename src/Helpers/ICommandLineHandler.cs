namespace GitHub.Helpers
{
    /// <summary>
    /// Provides misc helpers for handling command line arguments passed to the GitHub for Windows process
    /// </summary>
    public interface ICommandLineHandler
    {
        /// <summary>
        /// Parameterless, so the arguments are not passed in through this call.
        /// </summary>
        void Handle();
    }
}
