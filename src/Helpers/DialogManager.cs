/*
 * Shows a folder picker and returns the chosen path, or null if the user cancels; before Vista it
 * falls back to the WinForms FolderBrowserDialog, otherwise it uses CommonOpenFileDialog in folder
 * mode.
 */
using System.ComponentModel.Composition;
using System.Windows.Forms;
using GitHub.IO;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace GitHub.Helpers
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDialogManager))]
    public class DialogManager : IDialogManager
    {
        readonly IEnvironment environment;

        [ImportingConstructor]
        public DialogManager(IEnvironment environment)
        {
            Ensure.ArgumentNotNull(environment, "environment");
            this.environment = environment;
        }

        public string BrowseForFolder(string selectedPath, string title)
        {
            if (environment.OSVersion.Version.Major < 6) {
                // Windows XP is ghetto. We still have users using this.
                return BrowseForFolderIfOperatingSystemIsSad(selectedPath);
            }
            // The starting path is used as default name, default directory and initial directory
            // so the dialog opens there.
            using (CommonOpenFileDialog dlg = new CommonOpenFileDialog() {
                DefaultFileName = selectedPath,
                DefaultDirectory = selectedPath,
                InitialDirectory = selectedPath,
                IsFolderPicker = true
            }) {
                if (title != null) {
                    dlg.Title = title;
                }
                // Any result other than Ok, such as cancel, yields null.
                return dlg.ShowDialog() != CommonFileDialogResult.Ok
                    ? null
                    : dlg.FileName;
            }
        }

        static string BrowseForFolderIfOperatingSystemIsSad(string selectedPath)
        {
            using (FolderBrowserDialog folderDialog = new FolderBrowserDialog() {
                SelectedPath = selectedPath
            }) {
                // Only OK returns the selected path; any other result falls through to null.
                if (folderDialog.ShowDialog() == DialogResult.OK)
                {
                    return folderDialog.SelectedPath;
                }
            }
            return null;
        }
    }
}
