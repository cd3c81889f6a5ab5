/*
 * Declares a folder picker that takes an initial path and a title and returns a string.
 */
namespace GitHub.Helpers
{
    public interface IDialogManager
    {
        string BrowseForFolder(string selectedPath, string title);
    }
}
