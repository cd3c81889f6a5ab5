namespace GitHub.Models
{
    /// <summary>
    /// Represents the differences in a single file 
    /// </summary>
    public interface IFileDiff
    {
        string RelativePath { get; }
        /// <summary>
        /// Differs from RelativePath when the file was renamed, so compare both to detect a move.
        /// </summary>
        string OldRelativePath { get; }
        string ChangeType { get; }
        IRepositoryModel Repository { get; }
        ICommitIdentity Commit { get; }
        bool IsCommitted { get; }
    }
}
