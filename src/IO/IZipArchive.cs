using System;

namespace GitHub.IO
{
    public interface IZipArchive
    {
        /// <summary>
        /// Extracts every entry of the archive below the destination folder, reporting the share
        /// of entries done (0 to 99).
        /// </summary>
        IObservable<ProgressResult> ExtractToDirectory(string archivePath, string destinationDirectory);
    }
}
