/*
 * Bundles eleven read-only service properties into one context object, so a consumer can take a
 * single dependency rather than each service separately. None of the properties has a setter.
 */
using GitHub.Cache;
using GitHub.IO;
using GitHub.Models;
using GitHub.ViewModels;
using GitHub.PortableGit.Helpers;

namespace GitHub.Helpers
{
    public interface ICommandHandlerContext
    {
        IUrlProtocolInstaller UrlProtocolHandler { get; }
        ILoginCache LoginCache { get; }
        IFeaturePreview FeaturePreview { get; }
        IGitHubSshManager GitHubSshManager { get; }
        ISshKeyHelper SshKeyHelper { get; }
        IOperatingSystem OperatingSystem { get; }
        IRepositoryHosts RepositoryHosts { get; }
        IGitShellLauncher GitShellLauncher { get; }
        IUserSettingsModel UserSettings { get; }
        IShortcutManager ShortcutManager { get; }
        IAppLogManager AppLogManager { get; }
    }
}
