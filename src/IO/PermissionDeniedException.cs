namespace GitHub.IO
{
    /// <summary>
    /// The remote refused access to the repository.
    /// </summary>
    public class PermissionDeniedException : ProcessException
    {
        public PermissionDeniedException(ProcessException processException)
            : base(processException)
        {
        }
    }
}
