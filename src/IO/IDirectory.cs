using System.Collections.Generic;

namespace GitHub.IO
{
    public interface IDirectory
    {
        string FullName { get; }
        string Name { get; }
        IDirectory Root { get; }
        bool Exists { get; }
        bool IsEmpty { get; }

        IEnumerable<IDirectory> EnumerateDirectories();
        void Create();
        void Delete(bool recursive);

        /// <summary>
        /// Copies every file and folder below this one into the destination, replacing files
        /// that are already there.
        /// </summary>
        void CopyTo(IDirectory destination);
    }
}
