using System;
using System.Reactive;
using GitHub.Api;

namespace GitHub.PortableGit.Helpers
{
    public interface IGitHubSshManager
    {
        /// <summary>
        /// Makes the SSH key ready for git: the key pair exists, an ssh-agent holds it, and the
        /// signed-in account on the host knows its public key.
        /// </summary>
        IObservable<Unit> InitializeAndStartSshAgent(IApiClient apiClient);
    }
}
