/*
 * File operations behind an interface, so callers can read, write, copy, move and delete a file by
 * path without touching the disk directly. FileWrapper implements it over the static File methods.
 */
using System.Collections.Generic;
using System.Text;

namespace GitHub.IO
{
    public interface IFile
    {
        string FullName { get; }
        string NameWithoutExtension { get; }
        bool Exists { get; }
        long Length { get; }
        IDirectory Directory { get; }

        string ReadAllText();
        string ReadAllText(Encoding encoding);
        byte[] ReadAllBytes();
        IEnumerable<string> ReadLines();
        void WriteAllText(string contents);
        void WriteAllText(string contents, Encoding encoding);
        void WriteAllLines(IEnumerable<string> lines);
        void AppendText(string contents);
        void CopyTo(string destinationPath, bool overwrite);
        /// <summary>
        /// With FileWrapper, the object still names the old path after a move.
        /// </summary>
        void MoveTo(string destinationPath);
        void Delete();
    }
}
