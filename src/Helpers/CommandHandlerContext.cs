/*
 * MEF shares one instance of this bundle of eleven services used by command handlers. Each service
 * arrives as a Lazy wrapper and is created only when its property is first read, so building the
 * context does not build the services. The properties simply unwrap the matching field.
 */
using System;
using System.ComponentModel.Composition;
using GitHub.Cache;
using GitHub.IO;
using GitHub.Models;
using GitHub.PortableGit.Helpers;
using GitHub.ViewModels;

namespace GitHub.Helpers
{
    [Export(typeof(ICommandHandlerContext))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CommandHandlerContext : ICommandHandlerContext
    {
        /// <summary>
        /// Kept as Lazy wrappers rather than resolved values so that services a handler never
        /// touches are never created.
        /// </summary>
        readonly Lazy<IRepositoryHosts> repositoryHosts;
        readonly Lazy<IOperatingSystem> operatingSystem;
        readonly Lazy<IUrlProtocolInstaller> urlProtocolHandler;
        readonly Lazy<ILoginCache> loginCache;
        readonly Lazy<IFeaturePreview> featurePreview;
        readonly Lazy<ISshKeyHelper> sshKeyHelper;
        readonly Lazy<IGitShellLauncher> gitShellLauncher;
        readonly Lazy<IUserSettingsModel> userSettings;
        readonly Lazy<IShortcutManager> shortcutManager;
        readonly Lazy<IAppLogManager> appLogManager;
        readonly Lazy<IGitHubSshManager> gitHubSshManager;

        /// <summary>
        /// MEF calls this constructor and supplies every Lazy import.
        /// </summary>
        [ImportingConstructor]
        public CommandHandlerContext(
            Lazy<IRepositoryHosts> repositoryHosts,
            Lazy<IOperatingSystem> operatingSystem,
            Lazy<IUrlProtocolInstaller> urlProtocolHandler,
            Lazy<ILoginCache> loginCache,
            Lazy<IFeaturePreview> featurePreview,
            Lazy<ISshKeyHelper> sshKeyHelper,
            Lazy<IGitShellLauncher> gitShellLauncher,
            Lazy<IUserSettingsModel> userSettings,
            Lazy<IShortcutManager> shortcutManager, 
            Lazy<IAppLogManager> appLogManager,
            Lazy<IGitHubSshManager> gitHubSshManager)
        {
            // Only the wrappers are checked here; the services are not created yet, so a failure
            // creating one shows up when its property is first read, not at construction.
            Ensure.ArgumentNotNull(repositoryHosts, "repositoryHosts");
            Ensure.ArgumentNotNull(operatingSystem, "operatingSystem");
            Ensure.ArgumentNotNull(urlProtocolHandler, "urlProtocolHandler");
            Ensure.ArgumentNotNull(loginCache, "loginCache");
            Ensure.ArgumentNotNull(featurePreview, "featurePreview");
            Ensure.ArgumentNotNull(sshKeyHelper, "sshKeyHelper");
            Ensure.ArgumentNotNull(gitShellLauncher, "gitShellLauncher");
            Ensure.ArgumentNotNull(userSettings, "userSettings");
            Ensure.ArgumentNotNull(shortcutManager, "shortcutManager");
            Ensure.ArgumentNotNull(appLogManager, "appLogManager");
            Ensure.ArgumentNotNull(gitHubSshManager, "gitHubSshManager");

            this.repositoryHosts = repositoryHosts;
            this.operatingSystem = operatingSystem;
            this.urlProtocolHandler = urlProtocolHandler;
            this.loginCache = loginCache;
            this.featurePreview = featurePreview;
            this.sshKeyHelper = sshKeyHelper;
            this.gitShellLauncher = gitShellLauncher;
            this.userSettings = userSettings;
            this.shortcutManager = shortcutManager;
            this.appLogManager = appLogManager;
            this.gitHubSshManager = gitHubSshManager;
        }

        /// <summary>
        /// Each getter reads Lazy.Value, which creates the service on first access and returns that
        /// same instance on later reads.
        /// </summary>
        public IOperatingSystem OperatingSystem { get { return operatingSystem.Value; } }
        public IRepositoryHosts RepositoryHosts { get { return repositoryHosts.Value; } }
        public IUrlProtocolInstaller UrlProtocolHandler { get { return urlProtocolHandler.Value; } }
        public ILoginCache LoginCache { get { return loginCache.Value; } }
        public IFeaturePreview FeaturePreview { get { return featurePreview.Value; } }
        public ISshKeyHelper SshKeyHelper { get { return sshKeyHelper.Value; } }
        public IGitShellLauncher GitShellLauncher { get { return gitShellLauncher.Value; } }
        public IUserSettingsModel UserSettings { get { return userSettings.Value; } }
        public IShortcutManager ShortcutManager { get { return shortcutManager.Value; } }
        public IAppLogManager AppLogManager { get { return appLogManager.Value; } }
        public IGitHubSshManager GitHubSshManager { get { return gitHubSshManager.Value; } }
    }
}
