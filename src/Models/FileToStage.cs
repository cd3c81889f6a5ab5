/*
 * Stages one file through an exclusive repository connection, including its old path when the file
 * was renamed.
 */
using System;
using System.Reactive;
using GitHub.RepositoryConnections;
using GitHub.Extensions;
using GitHub.Helpers;
using System.Reactive.Linq;

namespace GitHub.Models
{
    public class FileToStage : IStageable
    {
        public FileToStage(string relativePath, string oldRelativePath)
        {
            Ensure.ArgumentNotNullOrEmptyString(relativePath, "relativePath");
            RelativePath = relativePath;
            OldRelativePath = oldRelativePath;
        }

        public string RelativePath { get; private set; }
        public string OldRelativePath { get; private set; }

        public IObservable<Unit> Stage(IExclusiveRepositoryConnection repositoryConnection)
        {
            // Defer makes the path check and the StagePath calls happen on each subscription, not
            // when Stage is called.
            return Observable.Defer(() => {
                // Both paths are staged only when the old path is non-blank and differs ignoring
                // case, e.g. "a.txt" to "b.txt" stages both while "A.txt" to "a.txt" stages just
                // "a.txt".
                if (!string.Equals(RelativePath, OldRelativePath, StringComparison.OrdinalIgnoreCase) &&
                        !string.IsNullOrWhiteSpace(OldRelativePath)) {
                    return repositoryConnection.StagePath(OldRelativePath).ContinueAfter(() =>
                        repositoryConnection.StagePath(RelativePath));
                }

                return repositoryConnection.StagePath(RelativePath);
            });
        }
    }
}
