/*
 * Keeps shortcut fields as plain properties. Load copies them from a WScript.Shell shortcut
 * object, and Save copies them back and writes the file; both go through WithShortcut, which
 * creates and releases the COM objects around one action. Save(path) records the path, so a later
 * Save() writes to it.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace GitHub.IO
{
    /// <summary>
    /// Reads and writes .lnk files through the Windows Script Host shell object. The COM objects
    /// live only for each read or save, so Dispose has nothing left to release.
    /// </summary>
    public sealed class ShellLink : IShellLink
    {
        /// <summary>
        /// The file this link was loaded from or last saved to. It stays unset for a link made with
        /// the constructor until Save(path) is called.
        /// </summary>
        string path;

        public string Target { get; set; }
        public string Arguments { get; set; }
        public string Description { get; set; }
        public string WorkingDirectory { get; set; }
        public string IconPath { get; set; }
        public int IconIndex { get; set; }

        public static ShellLink Load(string path)
        {
            var link = new ShellLink { path = path };
            WithShortcut(path, shortcut =>
            {
                link.Target = shortcut.TargetPath;
                link.Arguments = shortcut.Arguments;
                link.Description = shortcut.Description;
                link.WorkingDirectory = shortcut.WorkingDirectory;
                // IconLocation reads "C:\path\app.exe,1"
                string iconLocation = shortcut.IconLocation;
                // The split is at the last comma, so "C:\a,b\app.exe,1" gives IconPath
                // "C:\a,b\app.exe" and IconIndex 1. With no comma, the whole string is the path
                // and the index is 0.
                var comma = iconLocation.LastIndexOf(',');
                link.IconPath = comma < 0 ? iconLocation : iconLocation.Substring(0, comma);
                link.IconIndex = comma < 0 ? 0 : int.Parse(iconLocation.Substring(comma + 1), CultureInfo.InvariantCulture);
            });
            return link;
        }

        public void Save()
        {
            Save(path);
        }

        public void Save(string path)
        {
            WithShortcut(path, shortcut =>
            {
                shortcut.TargetPath = Target;
                // Null text fields are written as empty strings.
                shortcut.Arguments = Arguments ?? "";
                shortcut.Description = Description ?? "";
                shortcut.WorkingDirectory = WorkingDirectory ?? "";
                // A null IconPath formats as empty, e.g. ",0".
                shortcut.IconLocation = string.Format(CultureInfo.InvariantCulture, "{0},{1}", IconPath, IconIndex);
                shortcut.Save();
            });
            // The path is recorded only after the write returns, so a failed save keeps the old
            // path.
            this.path = path;
        }

        static void WithShortcut(string path, Action<dynamic> action)
        {
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            try
            {
                dynamic shortcut = shell.CreateShortcut(path);
                try
                {
                    action(shortcut);
                }
                finally
                {
                    // Each object is released in its own finally, so a failing action still frees
                    // both.
                    Marshal.FinalReleaseComObject(shortcut);
                }
            }
            finally
            {
                Marshal.FinalReleaseComObject(shell);
            }
        }

        public void Dispose()
        {
        }
    }
}
