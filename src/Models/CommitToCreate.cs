/*
 * Holds the repository, message and file list for a commit to be created; the constructor checks
 * them, and they are set only there.
 */
using System.Collections.Generic;
using GitHub.Helpers;
using GitHub.RepositoryConnections;

namespace GitHub.Models
{
    public class CommitToCreate : ICommitToCreate
    {
        public CommitToCreate(IRepositoryModel repository, string message, IReadOnlyList<IStageable> files)
        {
            Ensure.ArgumentNotNull(repository, "repository");
            // A null or empty message throws, but an empty file list is accepted because only null
            // is checked.
            Ensure.ArgumentNotNullOrEmptyString(message, "message");
            Ensure.ArgumentNotNull(files, "files");

            Repository = repository;
            Message = message;
            Files = files;
        }

        public IRepositoryModel Repository { get; private set; }
        public string Message { get; private set; }
        public IReadOnlyList<IStageable> Files { get; private set; }
    }
}
