namespace GitHub.IO
{
    /// <summary>
    /// A rebase stopped with conflicts.
    /// </summary>
    public class MergeConflictsInRebaseGitException : ProcessException
    {
        public MergeConflictsInRebaseGitException(ProcessException processException)
            : base(processException)
        {
        }
    }
}
