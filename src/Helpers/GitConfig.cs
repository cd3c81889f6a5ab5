/*
 * Reads and writes the global git identity settings user.name and user.email, running each access
 * as an operation on the keyed queue under the key "WriteToGitConfig". The two public
 * GetNameAndEmail overloads only take a name and email from a User or IAccount and pass them to
 * the private worker, which fills in each global setting only when it is absent. SaveNameAndEmail
 * overwrites the settings with values the caller supplies. Each operation opens and disposes its
 * own configuration from the factory, so no git configuration state is kept between calls.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Reactive;
using System.Reactive.Linq;
using Octokit;
using Akavache;
using GitHub.Extensions;
using GitHub.Models;
using GitHub.Services;
using LibGit2Sharp;
using NLog;
using IAccount = GitHub.Models.IAccount;

namespace GitHub.Helpers
{
    /// <summary>
    /// This class exists to take blocking disk-writing operations off the UI thread
    /// </summary>
    [Export(typeof (IGitConfig))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class GitConfig : IGitConfig
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        readonly IKeyedOperationQueue queue;
        readonly IConfigurationFactory configFactory;

        [ImportingConstructor]
        public GitConfig(IKeyedOperationQueue queue, IConfigurationFactory configFactory)
        {
            Ensure.ArgumentNotNull(queue, "queue");
            Ensure.ArgumentNotNull(configFactory, "configFactory");

            this.queue = queue;
            this.configFactory = configFactory;
        }

        public IObservable<Tuple<string, string>> GetNameAndEmail(User user)
        {
            // A null user leaves both defaults null, so the worker then only reads the existing
            // settings and writes nothing.
            string name = null;
            string email = null;

            if (user != null)
            {
                name = user.Name;
                email = user.Email;
            }

            return GetNameAndEmail(name, email);
        }

        public IObservable<Tuple<string, string>> GetNameAndEmail(IAccount account)
        {
            string name = null;
            string email = null;

            if (account != null)
            {
                name = account.Name;
                email = account.Email;
            }

            return GetNameAndEmail(name, email);
        }

        IObservable<Tuple<string, string>> GetNameAndEmail(string defaultName, string defaultEmail)
        {
            // EnqueueOperation is called as soon as this method runs, not at subscription time,
            // unlike SaveNameAndEmail, which wraps the call in Observable.Defer.
            return queue.EnqueueOperation("WriteToGitConfig", () =>
            {
                log.Debug("Reading global git configuration for user.name and user.email");
                using (var config = configFactory.CreateGlobalConfiguration())
                {
                    var name = config.GetWithDefault<string>("user.name", null);
                    if (name == null && !String.IsNullOrEmpty(defaultName))
                    {
                        name = defaultName;
                        log.Info(CultureInfo.InvariantCulture, "Setting default global git configuration for user.name b/c it was blank. value = {0}", name);
                        config.Set<string>("user.name", name, ConfigurationLevel.Global);
                    }

                    var email = config.GetWithDefault<string>("user.email", null);
                    if (email == null && !String.IsNullOrEmpty(defaultEmail))
                    {
                        email = defaultEmail;
                        log.Info(CultureInfo.InvariantCulture, "Setting default global git configuration for user.email b/c it was blank. value = {0}", email);
                        config.Set<string>("user.email", email, ConfigurationLevel.Global);
                    }

                    return Tuple.Create(name, email);
                }
            });
        }

        public IObservable<Unit> SaveNameAndEmail(string name, string email)
        {
            Ensure.ArgumentNotNullOrEmptyString(name, "name");
            Ensure.ArgumentNotNullOrEmptyString(email, "email");

            // Observable.Defer postpones enqueuing until someone subscribes and enqueues again for
            // each subscription; without a subscriber nothing is written.
            return Observable.Defer(() => queue.EnqueueOperation("WriteToGitConfig", () =>
            {
                log.Info("Saving global git configuration for user.name and user.email");
                using (var config = configFactory.CreateGlobalConfiguration())
                {
                    // A setting is written only when the stored value differs from the argument,
                    // so an unchanged setting is not rewritten; the value written has surrounding
                    // whitespace trimmed.
                    if (config.GetWithDefault<string>("user.name", null) != name)
                    {
                        log.Info(CultureInfo.InvariantCulture,
                            "Changing global git configuration for user.name. value = {0}",
                            name);
                        config.Set<string>("user.name", name.Trim(), ConfigurationLevel.Global);
                    }

                    if (config.GetWithDefault<string>("user.email", null) != email)
                    {
                        log.Info(CultureInfo.InvariantCulture,
                            "Changing global git configuration for user.email. value = {0}",
                            email);
                        config.Set<string>("user.email", email.Trim(), ConfigurationLevel.Global);
                    }
                }
                return Unit.Default;
            }));
        }
    }
}
