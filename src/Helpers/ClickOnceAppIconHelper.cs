/*
 * When the app runs as a ClickOnce network deployment, it points the DisplayIcon value of its
 * entry under the current user's Uninstall registry key at the App.ico shipped beside the
 * executable. It finds that entry by scanning each product subkey for a Publisher value equal to a
 * fixed string. It writes DisplayIcon only when the stored path differs, and it logs any exception
 * instead of letting it escape to the caller.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using NLog;

namespace GitHub.Helpers
{
    /// <summary>
    /// ClickOnce installs don't install the application icon on the Windows Uninstall dialog,
    /// so let's set it ourselves. Do it every app start to catch possibly moved application
    /// path on upgrade.
    /// </summary>
    public static class ClickOnceAppIconHelper
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        // see http://nsis.sourceforge.net/Add_uninstall_information_to_Add/Remove_Programs
        // see http://msdn.microsoft.com/en-us/library/ms912391%28v=winembedded.11%29.aspx
        const string UninstallKeyName = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        public static void SetAddRemoveProgramsIcon()
        {
            // Runs that are not network deployed return before touching the file system or the
            // registry.
            if (!System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed) return;

            try
            {
                var appIconPath = Path.Combine(Application.StartupPath, @"Images\App.ico");
                // With no icon on disk there is nothing to point the entry at, so the registry is
                // left as it is.
                if (!File.Exists(appIconPath)) return;

                log.Info(CultureInfo.InvariantCulture, "Updating registry with our application icon '{0}'", appIconPath);
                // The parent key is opened read-only; write access is requested only for each
                // product subkey.
                using (var uninstallKey = Registry.CurrentUser.OpenSubKey(UninstallKeyName))
                {
                    if (uninstallKey == null)
                    {
                        return;
                    }

                    var keyNames = uninstallKey.GetSubKeyNames();
                    foreach (string subKeyName in keyNames)
                    {
                        using (var productKey = uninstallKey.OpenSubKey(subKeyName, true))
                        {
                            if (productKey == null)
                            {
                                // A null here returns from the whole method, so any later subkeys
                                // are not examined.
                                return;
                            }

                            var publisher = productKey.GetValue("Publisher");
                            if (publisher != null && publisher.ToString() == "GitHub, Inc.")
                            {
                                var displayIcon = (string) productKey.GetValue("DisplayIcon", String.Empty);
                                // String inequality is ordinal and case-sensitive, so a stored
                                // path that differs only in letter case is rewritten.
                                if (displayIcon != appIconPath)
                                {
                                    productKey.SetValue("DisplayIcon", appIconPath);
                                }

                                // The scan stops at the first subkey whose publisher matches, so
                                // at most one entry is updated.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("Failed to update our uninstall application icon in the registry", e);
            }
        }
    }
}
