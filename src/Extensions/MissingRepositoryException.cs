using System;
using System.Globalization;

namespace GitHub.Extensions
{
    /// <summary>
    /// The repository's working directory is gone from disk (moved or deleted outside the program).
    /// </summary>
    public class MissingRepositoryException : Exception
    {
        public MissingRepositoryException(string repositoryDirectory)
            : base(String.Format(CultureInfo.InvariantCulture, "No repository was found at '{0}'.", repositoryDirectory))
        {
            RepositoryDirectory = repositoryDirectory;
        }

        public string RepositoryDirectory { get; private set; }
    }
}
