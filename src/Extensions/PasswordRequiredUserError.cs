/*
 * A ReactiveUI user error for a repository that needs a password; its message is the repository's
 * web host, and it carries the repository for handlers.
 */
using System;
using GitHub.Models;
using ReactiveUI.Xaml;

namespace GitHub.Extensions
{
    public class PasswordRequiredUserError : UserError
    {
        public PasswordRequiredUserError(IRepositoryModel repo)
            : base(repo.HostAddress.WebUri.Host, null, null, null, null)
        {
            Repo = repo;
        }

        public IRepositoryModel Repo { get; private set; }

        public IObservable<RecoveryOptionResult> Throw()
        {
            return Throw(this);
        }
    }
}
