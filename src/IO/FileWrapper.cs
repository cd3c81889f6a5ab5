/*
 * Wraps a FileInfo so that file reads, writes, copies, moves and deletes go through IFile. Every
 * operation passes FullName to the static File methods, so the stored FileInfo only supplies the
 * path and names. That FileInfo is never refreshed.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GitHub.IO
{
    /// <summary>
    /// An IFile over a path on disk. Exists and Length are read from disk on every call.
    /// </summary>
    public class FileWrapper : IFile
    {
        readonly FileInfo fileInfo;

        public FileWrapper(string path)
        {
            fileInfo = new FileInfo(path);
        }

        public string FullName
        {
            get { return fileInfo.FullName; }
        }

        public string NameWithoutExtension
        {
            get { return Path.GetFileNameWithoutExtension(fileInfo.Name); }
        }

        public bool Exists
        {
            get { return File.Exists(FullName); }
        }

        public long Length
        {
            // A fresh FileInfo is used because the stored one caches its state once read and would
            // report a stale size after a write. Throws FileNotFoundException when the file is
            // missing.
            get { return new FileInfo(FullName).Length; }
        }

        public IDirectory Directory
        {
            // DirectoryName is null for a root path, and then Directory is null instead of a
            // wrapper.
            get { return fileInfo.DirectoryName == null ? null : new DirectoryWrapper(fileInfo.DirectoryName); }
        }

        public string ReadAllText()
        {
            return File.ReadAllText(FullName);
        }

        public string ReadAllText(Encoding encoding)
        {
            return File.ReadAllText(FullName, encoding);
        }

        public byte[] ReadAllBytes()
        {
            return File.ReadAllBytes(FullName);
        }

        public IEnumerable<string> ReadLines()
        {
            // Lazy: the file opens when enumeration starts and stays open until it ends.
            return File.ReadLines(FullName);
        }

        public void WriteAllText(string contents)
        {
            File.WriteAllText(FullName, contents);
        }

        public void WriteAllText(string contents, Encoding encoding)
        {
            File.WriteAllText(FullName, contents, encoding);
        }

        public void WriteAllLines(IEnumerable<string> lines)
        {
            File.WriteAllLines(FullName, lines);
        }

        public void AppendText(string contents)
        {
            // Creates the file if it is missing.
            File.AppendAllText(FullName, contents);
        }

        public void CopyTo(string destinationPath, bool overwrite)
        {
            File.Copy(FullName, destinationPath, overwrite);
        }

        public void MoveTo(string destinationPath)
        {
            // Throws if the destination exists. Afterwards this wrapper still names the old path,
            // since the stored FileInfo is not moved.
            File.Move(FullName, destinationPath);
        }

        public void Delete()
        {
            File.Delete(FullName);
        }

        public override string ToString()
        {
            return FullName;
        }
    }
}
