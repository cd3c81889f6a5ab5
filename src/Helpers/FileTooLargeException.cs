using System;
using System.Globalization;
using GitHub.IO;

namespace GitHub.Helpers
{
    /// <summary>
    /// A file is bigger than the caller is willing to load into memory. The message is shown in
    /// place of the file's diff.
    /// </summary>
    public class FileTooLargeException : Exception
    {
        public FileTooLargeException(IFile file, long maximumSize)
            : this(file.Length, maximumSize)
        {
        }

        public FileTooLargeException(long length, long maximumSize)
            : base(String.Format(CultureInfo.CurrentCulture,
                "This file is too large to show ({0:N0} bytes; the limit is {1:N0} bytes).", length, maximumSize))
        {
        }
    }
}
