/*
 * Extracts each entry of a zip archive under a destination folder, synchronously inside the
 * subscription, reporting progress after each entry and completing once the archive is closed.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace GitHub.IO
{
    [Export(typeof(IZipArchive))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ZipFileArchive : IZipArchive
    {
        public IObservable<ProgressResult> ExtractToDirectory(string archivePath, string destinationDirectory)
        {
            return Observable.Create<ProgressResult>(observer =>
            {
                using (var archive = ZipFile.OpenRead(archivePath))
                {
                    var entries = archive.Entries;
                    for (var i = 0; i < entries.Count; i++)
                    {
                        var entry = entries[i];
                        var target = Path.Combine(destinationDirectory, entry.FullName);
                        // Folder entries end with a slash and have no name.
                        if (string.IsNullOrEmpty(entry.Name))
                        {
                            Directory.CreateDirectory(target);
                        }
                        else
                        {
                            // A file's folder may have no entry of its own in the archive, so it
                            // is created first; existing files at the target are overwritten.
                            Directory.CreateDirectory(Path.GetDirectoryName(target));
                            entry.ExtractToFile(target, true);
                        }
                        // Scaled to 99, not 100: with 4 entries this gives 24, 49, 74 and 99,
                        // because multiplying before the integer division keeps the steps even.
                        observer.OnNext(new ProgressResult((i + 1) * 99 / entries.Count));
                    }
                }
                observer.OnCompleted();
                // All the work is done before subscription returns, so there is nothing left to
                // cancel.
                return Disposable.Empty;
            });
        }
    }
}
