/*
 * Holds one uncommitted file in a repository: its path relative to the working directory, its
 * change type and an optional old path. The untracked flag and the full path are derived once in
 * the constructor and never change after that.
 */
using GitHub.ViewModels;
using GitHub.Extensions;
using System.Reactive.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.IO;
using GitHub.RepositoryConnections;
using GitHub.Helpers;

namespace GitHub.Models
{
    public class UncommittedFile
    {
        public IRepositoryModel Repository { get; private set; }

        private readonly string relativeFilePath;
        private readonly string fullPath;
        private readonly string changeType;
        private readonly string oldRelativePath;
        private readonly bool isUntracked;

        public UncommittedFile(IRepositoryModel repository, string relativeFilePath, string changeType = null, string oldRelativePath = null)
        {
            // The repository must be non-null because its LocalWorkingDirectory is read below to
            // build the full path.
            Ensure.ArgumentNotNull(repository, "repository");
            Ensure.ArgumentNotNullOrEmptyString(relativeFilePath, "relativeFilePath");

            Repository = repository;
            this.relativeFilePath = relativeFilePath;
            this.changeType = changeType;
            this.oldRelativePath = oldRelativePath;
            // Only a change type of exactly "new" marks the file untracked; null or any other
            // value counts as tracked.
            isUntracked = changeType == "new";
            // Path.Combine returns RelativeFilePath unchanged if it is rooted, so the full path
            // would then ignore the working directory.
            fullPath = System.IO.Path.Combine(Repository.LocalWorkingDirectory, RelativeFilePath);
        }

        public string RelativeFilePath { get { return relativeFilePath; } }
        public string ChangeType { get { return changeType; } }
        public string OldRelativePath { get { return oldRelativePath; } }
        public bool IsUntracked { get { return isUntracked; } }
        public string FullPath { get { return fullPath; } }
    }
}
