using System;

namespace GitHub.IO
{
    /// <summary>
    /// A clone that failed; CloneDirectory is the folder it was cloning into.
    /// </summary>
    public class CloneException : Exception
    {
        public CloneException(string message, string cloneDirectory, Exception innerException)
            : base(message, innerException)
        {
            CloneDirectory = cloneDirectory;
        }

        public string CloneDirectory { get; private set; }
    }
}
