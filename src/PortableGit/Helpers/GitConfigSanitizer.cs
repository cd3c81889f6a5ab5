/*
 * Repairs the user's global git configuration. It removes an http.proxy entry whose value is
 * blank, then fills user.name and user.email from the given callbacks, but only where they are
 * blank. A callback is invoked only when its key needs a value, and the configuration is disposed
 * when Sanitize returns.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using GitHub.Helpers;
using LibGit2Sharp;
using NLog;

namespace GitHub.PortableGit.Helpers
{
    [Export(typeof(IGitConfigSanitizer))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class GitConfigSanitizer : IGitConfigSanitizer
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        readonly IConfigurationFactory configurationFactory;

        [ImportingConstructor]
        public GitConfigSanitizer(IConfigurationFactory configurationFactory)
        {
            this.configurationFactory = configurationFactory;
        }

        public void Sanitize(Func<string> getName, Func<string> getEmail)
        {
            // The using block disposes the configuration after both repairs.
            using (var config = configurationFactory.CreateGlobalConfiguration())
            {
                // An empty http.proxy (left by old libgit2) makes every remote operation fail.
                var proxy = config.Get<string>("http.proxy", ConfigurationLevel.Global);
                // proxy is null when the key is absent. Only a present but blank value is removed,
                // and a real proxy is kept.
                if (proxy != null && string.IsNullOrWhiteSpace(proxy.Value))
                {
                    log.Warn("Removing the empty 'http.proxy' from the global git configuration");
                    config.Unset("http.proxy", ConfigurationLevel.Global);
                }

                SetIfBlank(config, "user.name", getName);
                SetIfBlank(config, "user.email", getEmail);
            }
        }

        static void SetIfBlank(Configuration config, string key, Func<string> getValue)
        {
            // Any non-blank value is left untouched. Whitespace-only counts as blank and is
            // replaced.
            if (!string.IsNullOrWhiteSpace(config.GetValueOrDefault<string>(key)))
            {
                return;
            }

            // A null callback, or one that returns a blank string, leaves the key unset.
            var value = getValue == null ? null : getValue();
            if (!string.IsNullOrWhiteSpace(value))
            {
                log.Info(CultureInfo.InvariantCulture, "Setting the blank global '{0}' to '{1}'", key, value);
                // The value is trimmed before it is stored, so "  ab " becomes "ab". The log line
                // shows the untrimmed value.
                config.Set(key, value.Trim(), ConfigurationLevel.Global);
            }
        }
    }
}
