using System;
using GitHub.Models;

namespace GitHub
{
    public partial interface IRepositoryHosts
    {
        /// <summary>
        /// Makes sure there is a login for the repository's host, asking the user for one when
        /// there is none (PasswordRequiredUserError). Gives false when the user declines.
        /// </summary>
        IObservable<bool> LogInToRepository(IRepositoryModel repository);
    }
}
