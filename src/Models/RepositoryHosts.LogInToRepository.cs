using System;
using System.Reactive.Linq;
using GitHub.Extensions;
using ReactiveUI.Xaml;

namespace GitHub.Models
{
    public partial class RepositoryHosts
    {
        public IObservable<bool> LogInToRepository(IRepositoryModel repository)
        {
            Ensure.ArgumentNotNull(repository, nameof(repository));

            // A repository without a remote host needs no login. git's credential helper gives
            // git the stored login, and git erases it when the host turns it down, so a missing
            // login is what asks the user again.
            if (repository.HostAddress == null)
                return Observable.Return(true);

            return loginCache.GetLoginAsync(repository.HostAddress)
                .SelectMany(login => login != null
                    ? Observable.Return(true)
                    : new PasswordRequiredUserError(repository).Throw()
                        .Select(result => result == RecoveryOptionResult.RetryOperation));
        }
    }
}
