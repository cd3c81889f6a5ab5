namespace GitHub.IO
{
    /// <summary>
    /// git refused to create a branch because one with that name exists.
    /// </summary>
    public class BranchAlreadyExistsException : ProcessException
    {
        public BranchAlreadyExistsException(ProcessException processException)
            : base(processException)
        {
        }
    }
}
