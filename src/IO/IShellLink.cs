using System;

namespace GitHub.IO
{
    /// <summary>
    /// A Windows shortcut (.lnk) file.
    /// </summary>
    public interface IShellLink : IDisposable
    {
        string Target { get; set; }
        string Arguments { get; set; }
        string Description { get; set; }
        string WorkingDirectory { get; set; }
        string IconPath { get; set; }
        int IconIndex { get; set; }

        /// <summary>
        /// Saves to the file the link was read from.
        /// </summary>
        void Save();
        void Save(string path);
    }
}
