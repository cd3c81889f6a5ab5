/*
 * Builds the Mono.Options set that maps the program's command-line switches onto an
 * ICommandHandler. The handler calls run only when the arguments are parsed with the returned set.
 */
using GitHub.Helpers;
using Mono.Options;

namespace GitHub.AppStartup
{
    /// <summary>
    /// The program's command-line options; each one hands its value to the command handler while
    /// the arguments are parsed, in the order they were given.
    /// </summary>
    public static class CommandLineOptions
    {
        public static OptionSet GetCommandLineOptions(ICommandHandler handler)
        {
            Ensure.ArgumentNotNull(handler, "handler");

            // Declared before it is assigned so that the help option's lambda can capture the
            // finished set and print every option, including itself.
            OptionSet options = null;
            // A trailing '=' makes a value required and ':' makes it optional. Options with
            // neither are plain flags, and their lambdas ignore the value. justdied is recognized
            // but does nothing, so it is consumed instead of left among the unparsed arguments.
            options = new OptionSet
            {
                { "u=|url=", "Clones the repository of a github-windows://openRepo/<url> link.", handler.ParseCloneUrl },
                { "p=|path=", "Opens the repository at the given path (a path alone does the same).", handler.SelectRepositoryByPath },
                { "cd=", "The directory that a relative repository path is resolved against.", handler.SetCurrentDirectory },
                { "open-shell:", "Opens the Git Shell, in the given directory if any.", handler.OpenShell },
                { "set-up-ssh", "Sets up the SSH key for the signed-in account and starts the SSH agent.", _ => handler.SetUpSshKeys() },
                { "credentials=", "Answers git as its credential helper: get, store or erase.", handler.HandleHttpsCreds },
                { "install", "Registers the github-windows URL protocol.", _ => handler.InstallUrlProtocol() },
                { "uninstall", "Removes the github-windows URL protocol.", _ => handler.UninstallUrlProtocol() },
                { "reinstall-shortcuts", "Creates the program's and the Git Shell's shortcuts again.", _ => handler.ReinstallShortcuts() },
                { "delete-cache", "Deletes the cached data (the program must not be running).", _ => handler.DeleteCache() },
                { "delete-credentials", "Deletes the stored credentials.", _ => handler.DeleteCredentials() },
                { "config:", "Shows the settings, or sets one: --config=NAME=VALUE.", handler.Config },
                { "toggle-developer-tools", "Adds or removes the developer tools on the Git Shell's PATH.", _ => handler.ToggleDeveloperToolsInPath() },
                { "justdied", "The program was restarted after a crash.", _ => { } },
                { "h|?|help", "Shows this help.", _ => handler.ShowHelp(options) },
            };
            return options;
        }
    }
}
