/*
 * Runs setup work each time an account host signs in. SetupPostLoginHandler watches the login
 * state of both the enterprise and GitHub hosts and, for each one that becomes logged in, waits
 * for the caller's git-extraction observable before calling PostLoginTasks with that host's model.
 * PostLoginTasks reads the git user name and email, starts the SSH agent with the host's API
 * client, then passes the name and email to the config sanitizer.
 */
using System;
using System.ComponentModel.Composition;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.PortableGit.Helpers;
using NLog;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace GitHub.ViewModels
{
    [Export(typeof(IApplicationShellInitializer))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ApplicationShellInitializer : IApplicationShellInitializer
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly IDashboardAccountsListViewModel accountsList;
        readonly IGitHubSshManager gitHubSshManager;
        readonly IGitConfigSanitizer configSanitizer;
        readonly Func<IRepositoryHost, Tuple<string, string>> ensureGitConfig;

        [ImportingConstructor]
        public ApplicationShellInitializer(IDashboardAccountsListViewModel accountsList,
                                           IGitHubSshManager gitHubSshManager,
                                           IGitConfigSanitizer configSanitizer,
                                           IGitConfig gitConfig,
                                           IAppContext appContext)
        {
            Ensure.ArgumentNotNull(accountsList, "accountsList");
            Ensure.ArgumentNotNull(gitHubSshManager, "gitHubSshManager");
            Ensure.ArgumentNotNull(configSanitizer, "configSanitizer");
            Ensure.ArgumentNotNull(gitConfig, "gitConfig");
            Ensure.ArgumentNotNull(appContext, "appContext");

            this.accountsList = accountsList;
            this.gitHubSshManager = gitHubSshManager;
            this.configSanitizer = configSanitizer;
            ensureGitConfig = (host) =>
            {
                // ToTask().Result blocks the calling thread until the name-and-email lookup for
                // the host's user yields; a failed lookup throws here and is caught by
                // PostLoginTasks.
                var t = gitConfig.GetNameAndEmail(host.User).ToTask().Result;
                log.Info("Running post login tasks. ~/.gitconfig is set up with user.name = '{0}' and user.email = '{1}'",
                    t.Item1,
                    t.Item2);
                return t;
            };
        }

        public void SetupPostLoginHandler(Func<IObservable<Unit>> gitExtractedEnsurer)
        {
            // WhenAny emits the host when IsLoggedIn changes and also its current value on
            // subscription, so a host that is already logged in triggers the tasks at once; the
            // Where drops logouts, and each later login runs the tasks again.
            accountsList.WhenAny(x => x.EnterpriseHost.IsLoggedIn, x => x.Sender.EnterpriseHost)
                .Merge(accountsList.WhenAny(x => x.GitHubHost.IsLoggedIn, x => x.Sender.GitHubHost))
                .Where(host => host.IsLoggedIn)
                .Subscribe(
                host =>
                {
                    // Post-login work waits until the observable returned by gitExtractedEnsurer
                    // finishes, and the task-pool scheduler is passed for the continuation.
                    gitExtractedEnsurer().ContinueAfter(() =>
                    {
                        PostLoginTasks(host.Model);
                        return Observable.Return(Unit.Default);
                    }, RxApp.TaskpoolScheduler).Subscribe();
                }
            );
        }

        void PostLoginTasks(IRepositoryHost host)
        {
            try
            {
                // This runs first because the sanitizer needs the name and email; if it throws,
                // the SSH agent and sanitize steps are skipped.
                var gitNameAndEmail = ensureGitConfig(host);
                gitHubSshManager.InitializeAndStartSshAgent(host.ApiClient).Subscribe();
                configSanitizer.Sanitize(() => gitNameAndEmail.Item1, () => gitNameAndEmail.Item2);
            }
            catch (Exception e)
            {
                // Exceptions thrown above are logged and not rethrown.
                log.Error("Failed post-login tasks", e);
            }
        }
    }
}
