namespace GitHub.ViewModels
{
    /// <summary>
    /// This interface defines a JavaScript-Dotnet delegate. The interface will be
    /// exported to the JS runtime and proxied.
    /// Therefore, all methods on this type must have friendly type signatures.
    /// </summary>
    public interface ITutorialJsDelegate
    {
        /// <summary>
        /// Methods here take only string or double parameters. Renaming or retyping any of them
        /// changes what the script side must call.
        /// </summary>
        void Open();
        void Quit();
        void Close();
        void UpdatePopupTarget(string target);
        void UpdateHeight(double height);
        void RegisterForTrigger(string triggerName);
        void MakeLocalChanges(string fileName, string content);
    }
}
