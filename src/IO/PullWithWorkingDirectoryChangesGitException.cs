namespace GitHub.IO
{
    /// <summary>
    /// A pull stopped because uncommitted changes are in the way.
    /// </summary>
    public class PullWithWorkingDirectoryChangesGitException : ProcessException
    {
        public PullWithWorkingDirectoryChangesGitException(ProcessException processException)
            : base(processException)
        {
        }
    }
}
