/*
 * Wraps a DirectoryInfo so that directory queries and changes go through IDirectory. Names come
 * from the DirectoryInfo built once in the constructor, while the other members go to the disk by
 * path. Root, EnumerateDirectories and CopyTo each produce new wrappers rather than sharing this
 * one.
 */
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace GitHub.IO
{
    /// <summary>
    /// An IDirectory over a path on disk. Exists and IsEmpty are read from disk on every call.
    /// </summary>
    public class DirectoryWrapper : IDirectory
    {
        readonly DirectoryInfo directoryInfo;

        public DirectoryWrapper(string path)
        {
            directoryInfo = new DirectoryInfo(path);
        }

        public string FullName
        {
            get { return directoryInfo.FullName; }
        }

        public string Name
        {
            get { return directoryInfo.Name; }
        }

        public IDirectory Root
        {
            get { return new DirectoryWrapper(directoryInfo.Root.FullName); }
        }

        public bool Exists
        {
            get { return Directory.Exists(FullName); }
        }

        public bool IsEmpty
        {
            // Stops at the first entry found. It throws if the folder is missing, because
            // enumerating a missing directory throws.
            get { return !Directory.EnumerateFileSystemEntries(FullName).Any(); }
        }

        public IEnumerable<IDirectory> EnumerateDirectories()
        {
            return Directory.EnumerateDirectories(FullName).Select(path => (IDirectory)new DirectoryWrapper(path));
        }

        public void Create()
        {
            Directory.CreateDirectory(FullName);
        }

        public void Delete(bool recursive)
        {
            Directory.Delete(FullName, recursive);
        }

        public void CopyTo(IDirectory destination)
        {
            // The destination is created first; CreateDirectory does nothing if it already exists.
            // Top-level files are then copied, and each subfolder recurses into a same-named
            // folder, so a/x.txt and a/b/y.txt copied into c become c/x.txt and c/b/y.txt.
            destination.Create();
            foreach (var file in Directory.EnumerateFiles(FullName))
            {
                File.Copy(file, Path.Combine(destination.FullName, Path.GetFileName(file)), true);
            }
            foreach (var directory in EnumerateDirectories())
            {
                directory.CopyTo(new DirectoryWrapper(Path.Combine(destination.FullName, directory.Name)));
            }
        }

        public override string ToString()
        {
            return FullName;
        }
    }
}
