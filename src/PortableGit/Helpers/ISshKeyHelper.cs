using System;

namespace GitHub.PortableGit.Helpers
{
    /// <summary>
    /// The SSH key pair that the program uses with the hosts (~/.ssh/github_rsa).
    /// </summary>
    public interface ISshKeyHelper
    {
        string PrivateKeyPath { get; }

        /// <summary>
        /// The public key ("ssh-rsa AAAA... comment"), made with ssh-keygen first when the pair
        /// does not exist yet.
        /// </summary>
        IObservable<string> GetOrCreatePublicKey();
    }
}
