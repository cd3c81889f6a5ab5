/*
 * Gives the public half of the program's RSA key pair in the user profile's .ssh folder, making
 * the pair first when its .pub file is absent. Key generation runs ssh-keygen through SshTools,
 * which takes the tool from the portable git or else the PATH, and the new .pub file is then read
 * back and trimmed.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Reactive.Linq;
using GitHub.IO;

namespace GitHub.PortableGit.Helpers
{
    [Export(typeof(ISshKeyHelper))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SshKeyHelper : ISshKeyHelper
    {
        readonly IOperatingSystem operatingSystem;
        readonly SshTools tools;

        [ImportingConstructor]
        public SshKeyHelper(IOperatingSystem operatingSystem, IPortableGitManager portableGitManager)
        {
            this.operatingSystem = operatingSystem;
            tools = new SshTools(portableGitManager);
        }

        public string PrivateKeyPath
        {
            get { return Path.Combine(operatingSystem.Environment.UserProfilePath, ".ssh", "github_rsa"); }
        }

        public IObservable<string> GetOrCreatePublicKey()
        {
            // Defer runs the file check on each subscription rather than at the call, so a pair
            // made after the call is still found.
            return Observable.Defer(() =>
            {
                var publicKey = PrivateKeyPath + ".pub";
                if (operatingSystem.FileExists(publicKey))
                {
                    return Observable.Return(operatingSystem.GetFile(publicKey).ReadAllText().Trim());
                }

                operatingSystem.CreateDirectory(Path.GetDirectoryName(PrivateKeyPath));
                var comment = string.Format(CultureInfo.InvariantCulture, "{0}@{1}", Environment.UserName, Environment.MachineName);
                // -N "" gives the key an empty passphrase, and -f writes PrivateKeyPath plus
                // PrivateKeyPath.pub, the file read next.
                var arguments = string.Format(CultureInfo.InvariantCulture, "-q -t rsa -b 4096 -N \"\" -C \"{0}\" -f \"{1}\"", comment, PrivateKeyPath);
                return tools.Run("ssh-keygen", arguments)
                    .Select(_ => operatingSystem.GetFile(publicKey).ReadAllText().Trim());
            });
        }
    }
}
