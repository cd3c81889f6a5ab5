// Stand-in for the Windows API Code Pack's CommonOpenFileDialog (Microsoft.WindowsAPICodePack.Dialogs; not served
// here). It shows the Windows Forms folder browser when picking a folder and the Windows Forms open-file dialog
// otherwise.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public sealed class CommonOpenFileDialog : IDisposable
    {
        public string Title { get; set; }

        public string DefaultFileName { get; set; }

        public string DefaultDirectory { get; set; }

        public string InitialDirectory { get; set; }

        public bool IsFolderPicker { get; set; }

        /// <summary>
        /// The folder or file chosen.
        /// </summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            var directory = InitialDirectory ?? DefaultDirectory;
            if (IsFolderPicker)
            {
                using (var dialog = new FolderBrowserDialog { Description = Title, SelectedPath = directory })
                {
                    if (dialog.ShowDialog() != DialogResult.OK)
                        return CommonFileDialogResult.Cancel;
                    FileName = dialog.SelectedPath;
                }
            }
            else
            {
                using (var dialog = new OpenFileDialog { Title = Title, InitialDirectory = directory, FileName = DefaultFileName })
                {
                    if (dialog.ShowDialog() != DialogResult.OK)
                        return CommonFileDialogResult.Cancel;
                    FileName = dialog.FileName;
                }
            }
            return CommonFileDialogResult.Ok;
        }

        public void Dispose()
        {
        }
    }
}
