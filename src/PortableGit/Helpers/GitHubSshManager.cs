/*
 * Readies the SSH key. It gets or creates the public key, starts ssh-agent when needed, and adds
 * the private key with ssh-add. When an API client is given, it also uploads the public key if the
 * account lacks it. Each step starts after the previous one completes. Any exception is logged and
 * replaced by one Unit, so the caller sees success even when a step fails.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using GitHub.Api;
using GitHub.Extensions;
using NLog;
using Octokit;

namespace GitHub.PortableGit.Helpers
{
    [Export(typeof(IGitHubSshManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class GitHubSshManager : IGitHubSshManager
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Matches ssh-agent -s lines such as "SSH_AUTH_SOCK=value; export SSH_AUTH_SOCK;". Group 1
        /// is the name and group 2 is the value up to the first semicolon.
        /// </summary>
        static readonly Regex agentVariableRegex = new Regex(@"^(SSH_AUTH_SOCK|SSH_AGENT_PID)=([^;]+);", RegexOptions.CultureInvariant);

        readonly ISshKeyHelper sshKeyHelper;
        readonly SshTools tools;

        [ImportingConstructor]
        public GitHubSshManager(ISshKeyHelper sshKeyHelper, IPortableGitManager portableGitManager)
        {
            this.sshKeyHelper = sshKeyHelper;
            tools = new SshTools(portableGitManager);
        }

        public IObservable<Unit> InitializeAndStartSshAgent(IApiClient apiClient)
        {
            return sshKeyHelper.GetOrCreatePublicKey()
                .SelectMany(publicKey => StartAgent()
                    .ContinueAfter(() => tools.Run("ssh-add", "\"" + sshKeyHelper.PrivateKeyPath + "\""))
                    .ContinueAfter(() => apiClient == null ? Observable.Return(Unit.Default) : UploadIfMissing(apiClient, publicKey)))
                .Catch<Unit, Exception>(ex =>
                {
                    log.Warn("Could not set up the SSH key", ex);
                    return Observable.Return(Unit.Default);
                });
        }

        /// <summary>
        /// Starts ssh-agent unless one runs for this process already, and points this process
        /// (and so the git it starts) at it.
        /// </summary>
        IObservable<Unit> StartAgent()
        {
            return Observable.Defer(() =>
            {
                // An agent socket is already set, so the agent started earlier, or inherited, is
                // reused.
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SSH_AUTH_SOCK")))
                {
                    return Observable.Return(Unit.Default);
                }

                // Runs ssh-agent -s. Its printed variables are read from Output once the run has
                // produced a value.
                var agent = tools.Run("ssh-agent", "-s");
                return agent
                    .SelectMany(_ => agent.Output)
                    .Select(line => agentVariableRegex.Match(line))
                    .Where(match => match.Success)
                    .Do(match => Environment.SetEnvironmentVariable(match.Groups[1].Value, match.Groups[2].Value))
                    .AsCompletion();
            });
        }

        IObservable<Unit> UploadIfMissing(IApiClient apiClient, string publicKey)
        {
            var key = new SshKey { Key = publicKey };
            // Collects all the account's keys first. It adds the key only when none has the same
            // data.
            return apiClient.GetSshKeys().ToList()
                .SelectMany(keys => keys.Any(known => key.HasSameDataAs(known))
                    ? Observable.Return(Unit.Default)
                    : apiClient.AddSshKey(key).SelectUnit());
        }
    }
}
