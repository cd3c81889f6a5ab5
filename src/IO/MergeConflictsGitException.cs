namespace GitHub.IO
{
    /// <summary>
    /// A merge stopped with conflicts.
    /// </summary>
    public class MergeConflictsGitException : ProcessException
    {
        public MergeConflictsGitException(ProcessException processException)
            : base(processException)
        {
        }
    }
}
