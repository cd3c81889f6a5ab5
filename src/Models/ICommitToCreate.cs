/*
 * Input for creating a commit: message, stageable files and target repository.
 */
using System.Collections.Generic;
using GitHub.RepositoryConnections;

namespace GitHub.Models
{
    public interface ICommitToCreate
    {
        string Message { get; }
        IReadOnlyList<IStageable> Files { get; }
        IRepositoryModel Repository { get; }
    }
}
