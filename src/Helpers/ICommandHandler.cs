/*
 * Declares the commands a handler exposes. They cover configuration, removal of cached data and
 * credentials, URL protocol and shortcut setup, shell and SSH key setup, clone URL and path
 * handling, and printing help for a Mono.Options OptionSet.
 */
using GitHub.Primitives;
using Mono.Options;

namespace GitHub.Helpers
{
    public interface ICommandHandler
    {
        void Config(string config);

        void DeleteCache();

        void DeleteCredentials();

        void HandleHttpsCreds(string command);

        void ReinstallShortcuts();

        void InstallUrlProtocol();

        void OpenShell(string workingDirectory);

        /// <summary>
        /// exit defaults to true when a caller omits it.
        /// </summary>
        void SetUpSshKeys(bool exit = true);

        void ParseCloneUrl(string raw);

        void SelectRepositoryByPath(string path);

        void SetCurrentDirectory(string path);

        /// <summary>
        /// The interface declares no setter for this property or for RepositoryToOpen, so only the
        /// implementation fills them.
        /// </summary>
        UriString RepoUrlToClone { get; }

        string RepositoryToOpen { get; }

        void UninstallUrlProtocol();

        void ShowHelp(OptionSet options);

        void ToggleDeveloperToolsInPath();
    }
}
