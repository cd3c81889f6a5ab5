namespace GitHub.IO
{
    /// <summary>
    /// Access was refused while reading from the remote, as in a pull.
    /// </summary>
    public class ReadPermissionDeniedException : PermissionDeniedException
    {
        public ReadPermissionDeniedException(PermissionDeniedException permissionDeniedException)
            : base(permissionDeniedException)
        {
        }
    }
}
