using System;

namespace GitHub.Extensions
{
    /// <summary>
    /// The remote has no branch of the name asked for (it was deleted there, or never pushed).
    /// </summary>
    public class RemoteBranchDoesNotExistException : Exception
    {
        public RemoteBranchDoesNotExistException(string message)
            : base(message)
        {
        }
    }
}
