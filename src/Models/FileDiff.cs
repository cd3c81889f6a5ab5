/*
 * Holds what a diff needs from a changed file: path, old path, change type and repository are
 * copied once at construction from a committed or uncommitted file, and the properties never
 * change afterwards.
 */
using GitHub.Helpers;

namespace GitHub.Models
{
    /// <summary>
    /// What every diff of a file knows: the file, its change and, for a committed file, the commit.
    /// </summary>
    public abstract class FileDiff : IFileDiff
    {
        /// <summary>
        /// Subclasses pick the constructor that matches where the change lives.
        /// </summary>
        protected FileDiff(CommittedFile committedFile)
        {
            Ensure.ArgumentNotNull(committedFile, nameof(committedFile));

            RelativePath = committedFile.RelativeFilePath;
            OldRelativePath = committedFile.OldRelativePath;
            ChangeType = committedFile.ChangeType;
            Repository = committedFile.Repository;
            Commit = committedFile.CommitIdentity;
            // Only committed files set Commit and IsCommitted; an uncommitted diff leaves them
            // null and false.
            IsCommitted = true;
        }

        protected FileDiff(UncommittedFile uncommittedFile)
        {
            Ensure.ArgumentNotNull(uncommittedFile, nameof(uncommittedFile));

            RelativePath = uncommittedFile.RelativeFilePath;
            OldRelativePath = uncommittedFile.OldRelativePath;
            ChangeType = uncommittedFile.ChangeType;
            Repository = uncommittedFile.Repository;
        }

        public string RelativePath { get; private set; }
        public string OldRelativePath { get; private set; }
        public string ChangeType { get; private set; }
        public IRepositoryModel Repository { get; private set; }
        public ICommitIdentity Commit { get; private set; }
        public bool IsCommitted { get; private set; }
    }
}
