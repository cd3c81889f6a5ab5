namespace GitHub.Helpers
{
    /// <summary>
    /// Handles registering us for Application Restart via the Application Recovery Manager
    /// </summary>
    public interface IRestartRecoveryManager
    {
        /// <summary>
        /// This registers the process with the Windows restart and recovery facilities.
        /// </summary>
        void RegisterForApplicationRecovery();
    }
}
