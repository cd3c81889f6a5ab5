/*
 * Wraps the dialog manager's folder browser and the WPF clipboard behind IWindows, for callers
 * that pick folders or copy text.
 */
using System.ComponentModel.Composition;
using System.Windows;
using GitHub.Helpers;

namespace GitHub.ViewModels
{
    [Export(typeof(IWindows))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class WindowsBridge : IWindows
    {
        readonly IDialogManager dialogManager;

        [ImportingConstructor]
        public WindowsBridge(IDialogManager dialogManager)
        {
            Ensure.ArgumentNotNull(dialogManager, "dialogManager");
            this.dialogManager = dialogManager;
        }

        public string BrowseForFolder(string selectedPath, string title)
        {
            return dialogManager.BrowseForFolder(selectedPath, title);
        }

        public BrowseForDirectoryResult BrowseForDirectory(string selectedPath, string title)
        {
            var path = dialogManager.BrowseForFolder(selectedPath, title);
            // A null path means no folder was chosen, which makes the first argument false;
            // otherwise the result carries the picked path.
            return new BrowseForDirectoryResult(path != null, path);
        }

        public void SetClipboardText(string text)
        {
            Clipboard.SetText(text);
        }
    }
}
