/*
 * Registers the app as the handler of a custom URL scheme under the current user's
 * Software\Classes key, and removes that registration again. Install and Uninstall call the
 * virtual registry methods. If either throws UnauthorizedAccessException, they relaunch the
 * running executable with --install or --uninstall through elevateCommand, unless a debugger is
 * attached. Registration writes only what differs from the values already present.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using NLog;

namespace GitHub.Helpers
{
    [Export(typeof(IUrlProtocolInstaller))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UrlProtocolInstaller : IUrlProtocolInstaller
    {
        public const string AppIdentifier = "github-windows";
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Root of the registration, which sits under the current user hive, e.g.
        /// Software\Classes\github-windows.
        /// </summary>
        readonly string baseKey = string.Format(CultureInfo.InvariantCulture, @"Software\Classes\{0}", AppIdentifier);
        readonly Action<string> elevateCommand;
        readonly IRegistry registry;

        [ImportingConstructor]
        public UrlProtocolInstaller(IRegistry registry) : this(registry, null)
        {
        }

        public UrlProtocolInstaller(IRegistry registry, Action<string> elevateCommand)
        {
            Ensure.ArgumentNotNull(registry, "registry");

            this.registry = registry;
            // The command runner can be supplied; it defaults to RunElevatedCommand, which starts
            // a new elevated process of this executable.
            this.elevateCommand = elevateCommand ?? RunElevatedCommand;
        }

        public void Install()
        {
            try
            {
                RegisterUrlProtocol();
            }
            catch (UnauthorizedAccessException)
            {
                if (Debugger.IsAttached)
                {
                    log.Warn("URL Protocol can't be registered without UAC, but a debugger is attached. Suppressing annoying dialog.");
                    return;
                }

                elevateCommand("--install");
            }
        }

        public virtual void RegisterUrlProtocol()
        {
            // Quotes the executable path and passes the clicked URL through %1, which Windows
            // fills in when the scheme is opened.
            string openCommand = string.Format(CultureInfo.InvariantCulture, @"""{0}"" -u=""%1""", Assembly.GetExecutingAssembly().Location);

            // Quick check to see if we're already installed
            if (registry.CurrentUser.ValueExistsAtSubKey(baseKey + @"\shell\open\command", openCommand))
            {
                log.Debug("URL Protocol already registered");
                return;
            }

            using (var appKey = registry.CurrentUser.CreateSubKey(baseKey))
            {
                if (appKey == null)
                {
                    log.Error(CultureInfo.InvariantCulture, "CreateSubKey {0} died, bailing", AppIdentifier);
                    return;
                }

                // The empty "URL Protocol" value is what marks this key as a URL scheme for
                // Windows; the default value is its display name.
                appKey.SetValue("URL Protocol", "");
                appKey.SetValue("", "URL:github-windows Protocol");

                using (var openKey = appKey.CreateSubKey(@"shell\open\command"))
                {
                    if (openKey == null)
                    {
                        // A null subkey ends registration here, so the DefaultIcon key is not
                        // written either.
                        return;
                    }

                    // The command is only written when the stored one differs, e.g. after the
                    // executable has moved.
                    if ((string)openKey.GetValue("") != openCommand)
                    {
                        openKey.SetValue("", openCommand);
                        log.Info(CultureInfo.InvariantCulture, "Registered UrlAppLauncher protocol: {0}", openCommand);
                    }
                }

                using (var iconKey = appKey.CreateSubKey(@"DefaultIcon"))
                {
                    if (iconKey == null)
                    {
                        return;
                    }

                    // We use the exe icon
                    var defaultIcon = string.Format(CultureInfo.InvariantCulture, "{0},-1", Assembly.GetExecutingAssembly().Location);

                    if ((string)iconKey.GetValue("") != defaultIcon)
                    {
                        iconKey.SetValue("", defaultIcon);
                    }
                }
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Launching a process. We could probably dispose this just fine.")]
        static void RunElevatedCommand(string command)
        {
            var exePath = Assembly.GetExecutingAssembly().Location;

            // UseShellExecute with the "runas" verb asks Windows to run the process elevated,
            // which shows a UAC prompt. Start returns without waiting for the process to finish.
            var process = new Process
            {
                StartInfo =
                {
                    FileName = exePath,
                    Arguments = command,
                    UseShellExecute = true,
                    Verb = "runas"
                }
            };

            process.Start();
        }

        public virtual void UnRegisterUrlProtocol()
        {
            // Deletes the whole scheme key with all its subkeys: command, icon and values.
            registry.CurrentUser.DeleteSubKeyTree(baseKey);

            log.Info("Unregistered UrlAppLaunch protocol");
        }

        public void Uninstall()
        {
            try
            {
                UnRegisterUrlProtocol();
            }
            catch (UnauthorizedAccessException)
            {
                if (Debugger.IsAttached)
                {
                    log.Warn("URL Protocol can't be unregistered without UAC, but a debugger is attached. Suppressing annoying dialog.");
                    return;
                }

                elevateCommand("--uninstall");
            }
        }
    }
}
