/*
 * Answers Git credential-helper commands for one request. The constructor parses key=value input
 * lines into a dictionary. Run then checks the host and path entries, builds a HostAddress and
 * dispatches get, store or erase to methods that read, save or clear a login through the injected
 * ILoginCache. Each cache call is waited on synchronously, so Run blocks until the cache replies.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Globalization;
using NLog;
using GitHub.Cache;
using GitHub.Extensions;
using Akavache;

namespace GitHub.Helpers
{
    public class CredentialHelper
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly ILoginCache loginCache;
        /// <summary>
        /// Parsed request fields keyed by name, such as host, path, username and password.
        /// </summary>
        readonly Dictionary<string, string> input = new Dictionary<string, string>();

        public CredentialHelper(ILoginCache loginCache, IEnumerable<string> inputArray)
        {
            this.loginCache = loginCache;
            foreach (var l in inputArray) {
                // Splits at the first '=' only, so "password=a=b" yields key "password" and value
                // "a=b"; a line without '=' or a repeated key throws here.
                var kvp = l.Split(new[] {'='}, 2);
                input.Add(kvp[0], kvp[1]);
            }
        }

        public string Run(string command)
        {
            Ensure.ArgumentNotNull(command, "command");

            string host;
            // Without a host there is nothing to look up, so null is returned before the command
            // is examined.
            if (!input.TryGetValue("host", out host)) {
                return null;
            }

            log.Info (@"Running command '{0}' for host '{1}'", command, host);

            string path;
            if (input.TryGetValue("path", out path)) {
                return "path parameter not supported by the GitHub credential provider";
            }

            var hostAddress = CreateHostAddressFromHostKey(host);
            if (hostAddress == null) {
                return String.Format (CultureInfo.InvariantCulture, "Invalid host address '{0}'", host);
            }

            // Unrecognised commands fall through and yield null.
            switch (command) {
            case "get":
                return RetrieveCredentials(hostAddress);
            case "store":
                return StoreCredentials(hostAddress);
            case "erase":
                return EraseCredentials(hostAddress);
            }

            return null;
        }

        string RetrieveCredentials (HostAddress hostAddress)
        {
            log.Info (CultureInfo.InvariantCulture, "Fetching login for '{0}'", hostAddress.CredentialCacheKeyHost);
            // Blocks on the cache lookup; non-critical errors are logged and turned into a null
            // login rather than thrown.
            var login = loginCache.GetLoginAsync(hostAddress)
                .Do(_ => { }, ex => {
                    log.Info(String.Format(CultureInfo.InvariantCulture, "Couldn't get key for '{0}'", hostAddress.CredentialCacheKeyHost), ex);
                })
                .CatchNonCritical(Observable.Return((LoginInfo) null))
                .ToTask().Result;

            if (login == null) {
                log.Warn("Failed - returning null");
                return null;
            }

            log.Info (@"Succeeded, username for {0} = {1}", hostAddress.CredentialCacheKeyHost, login.UserName);
            // Output is newline-terminated key=value lines, the same shape as the parsed input.
            return String.Format (CultureInfo.InvariantCulture, "username={0}\npassword={1}\n", login.UserName, login.Password);
        }

        string EraseCredentials(HostAddress hostAddress)
        {
            log.Info ("Git asked us to clear " + hostAddress.CredentialCacheKeyHost);

            try {
                loginCache.EraseLogin(hostAddress).Wait();
            } catch (Akavache.Sqlite3.Internal.SQLiteException ex) {
                log.Warn ("Failed to erase credentials", ex);
                return null;
            }

            return "";
        }

        string StoreCredentials(HostAddress hostAddress)
        {
            // Indexing throws KeyNotFoundException when username or password is absent; blank
            // values skip storing but still return an empty string.
            if (String.IsNullOrWhiteSpace(input["username"]) || String.IsNullOrWhiteSpace(input["password"])) {
                return "";
            }

            log.Info ("Git asked us to store {0}@{1}", input["username"], hostAddress.CredentialCacheKeyHost);

            // Wrapped in a factory so the retry helper can start the save-then-flush sequence
            // again for each attempt.
            Func<IObservable<Unit>> operation = () => loginCache.SaveLogin(input["username"], input["password"], hostAddress)
                .SelectMany(_ => loginCache.Flush());

            operation.StartWithRetry(3)
                .Catch<Unit, Exception>(e => {
                    log.Error("Could not store credentials", e);
                    return Observable.Return(Unit.Default);
                })
                .Wait();

            return "";
        }

        /// <summary>
        /// Converts the InvalidOperationException from HostAddress.Create into null, which Run
        /// reports as an invalid host address.
        /// </summary>
        static HostAddress CreateHostAddressFromHostKey(string hostKey)
        {
            try {
                return HostAddress.Create(hostKey);
            } catch (InvalidOperationException ex) {
                log.Warn ("Colud not create host address from host key", ex);
                return null;
            }
        }
    }
}
