namespace GitHub.Models
{
    public interface ICommitIdentity
    {
        /// <summary>
        /// A root commit has no parents, and a merge commit has two or more.
        /// </summary>
        int ParentCount { get; }
        Sha Sha { get; }
    }
}
