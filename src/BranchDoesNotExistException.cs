/*
 * Raised when a branch name is not in the repository.
 */
using System;

namespace GitHub
{
    public class BranchDoesNotExistException : Exception
    {
        public BranchDoesNotExistException(string message)
            : base(message)
        {
        }
    }
}
