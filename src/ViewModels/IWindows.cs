namespace GitHub.ViewModels
{
    /// <summary>
    /// The desktop services that view models use: the folder picker and the clipboard.
    /// </summary>
    public interface IWindows
    {
        /// <summary>
        /// Null when the user cancels.
        /// </summary>
        string BrowseForFolder(string selectedPath, string title);

        BrowseForDirectoryResult BrowseForDirectory(string selectedPath, string title);

        void SetClipboardText(string text);
    }
}
