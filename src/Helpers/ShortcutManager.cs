/*
 * Keeps the application's .appref-ms reference file in the local application data directory, plus
 * "Git Shell.lnk" shortcuts in the Programs and Desktop folders that launch it with --open-shell.
 * Install checks the application-data copy: if it exists, the copy is recreated when its
 * PublicKeyToken differs from the expected one, and shell shortcuts pointing at it get their icon
 * refreshed; if it is missing, the reference file and both shell links are created. Reinstall
 * recreates everything and then copies the reference file to the Start Menu and Desktop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using GitHub.Extensions;
using GitHub.IO;
using GitHub.Services;
using GitHub.ViewModels;
using NLog;

namespace GitHub.Helpers
{
    /// <summary>
    ///  The shortcut manager deals with the Application Shortcut file.
    /// </summary>
    [Export(typeof(IShortcutManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ShortcutManager : IShortcutManager
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Compared with the token parsed from an existing reference file; the same value is
        /// embedded in the content CreateGitHubClickOnceShortcut writes, so a freshly written file
        /// passes the check.
        /// </summary>
        public const string ClickOnceDeploymentPublicKeyToken = "317444273a93ac29";
        const string clickOnceShortcutFileName = "GitHub.appref-ms";
        readonly IOperatingSystem operatingSystem;

        /// <summary>
        /// Both lazies capture operatingSystem, so they are created only after it is assigned in
        /// the constructor, and each path is evaluated on first use.
        /// </summary>
        private Lazy<string> startMenuShortCutPathThunk;
        private Lazy<string> appDataShortCutPathThunk;

        private string AppDataShortcutPath
        {
            get { return appDataShortCutPathThunk.Value; }
        }

        private string StartMenuShortcutPath
        {
            get { return startMenuShortCutPathThunk.Value; }
        }

        /// <summary>
        /// Captures the hex characters after "PublicKeyToken=" up to the first following comma; the
        /// lazy quantifier stops at that comma, and a token not followed by a comma does not match.
        /// </summary>
        readonly Regex regex = new Regex("PublicKeyToken=(?<token>[A-Fa-f0-9]+?),");

        [ImportingConstructor]
        public ShortcutManager(IAppContext appContext)
        {
            Ensure.ArgumentNotNull(appContext, "AppContext");
            AppContext = appContext;
            operatingSystem = AppContext.OperatingSystem;

            appDataShortCutPathThunk = new Lazy<string>(() => GetAppDataShortcutPath(operatingSystem));
            startMenuShortCutPathThunk = new Lazy<string>(() => operatingSystem.Environment.ProgramsPath.Combine(clickOnceShortcutFileName));
        }

        protected IAppContext AppContext { get; private set; }

        public static string GetAppDataShortcutPath(IOperatingSystem operatingSystem)
        {
            return operatingSystem.Environment.LocalGitHubApplicationDataPath.Combine(clickOnceShortcutFileName);
        }

        void InstallShortcuts()
        {
            CreateGitHubClickOnceShortcut();
            foreach (var path in GetShellShortcutPaths())
            {
                SaveShellLink(path);
            }
        }

        /// <summary>
        /// InstallShortcuts runs first so the application-data reference file is recreated before
        /// it is copied; each copy failure is logged on its own and the other target is still
        /// tried, with existing files overwritten.
        /// </summary>
        void ReinstallShortcuts()
        {
            InstallShortcuts();
            var file = operatingSystem.GetFile(AppDataShortcutPath);
            foreach (var shortcutPath in GetAppShortcutPaths())
            {
                try
                {
                    file.CopyTo(shortcutPath, true);
                }
                catch (IOException e)
                {
                    log.Error("Error occurred copying the start menu shortcut", e);
                }
            }
        }

        public void Install()
        {
            IFile shortcutFile = operatingSystem.GetFile(AppDataShortcutPath);
            // An existing reference file means a previous run: only upgrades are applied and the
            // shell links are not recreated.
            if (shortcutFile.Exists)
            {
                UpgradeIfNecessary(shortcutFile);
                UpgradeShellShortcutsIfNecessary();
                return;
            }

            log.Info(CultureInfo.InvariantCulture, "Shortcut '{0}' missing. Assuming a first run.", AppDataShortcutPath);
            InstallShortcuts();
        }

        public void Reinstall()
        {
            ReinstallShortcuts();
        }

        protected void UpgradeIfNecessary(IFile shortcutFile)
        {
            // Check our shortcut to see what token was used to sign.
            string contents = shortcutFile.ReadAllText();
            Match match = regex.Match(contents);
            // No match means the file holds no PublicKeyToken followed by a comma, so it is left
            // alone; only a mismatched token triggers recreation.
            if (!match.Success || match.Groups["token"].Value.Equals(ClickOnceDeploymentPublicKeyToken, StringComparison.Ordinal))
            {
                return; // already signed with the expected key or it's not clickonce - we're done here...
            }

            CreateGitHubClickOnceShortcut();
        }

        void UpgradeShellShortcutsIfNecessary()
        {
            // Only shortcuts whose target resolves to the same full path as the application-data
            // reference file, compared case-insensitively, are touched, and they are saved only
            // when the icon path or index differs from the running assembly and index 1.
            var fullPath = Path.GetFullPath(AppDataShortcutPath);
            var iconPath = Assembly.GetExecutingAssembly().Location;
            foreach (var path in GetShellShortcutPaths())
            {
                if (File.Exists(path))
                {
                    try
                    {
                        using (var shellLink = operatingSystem.GetShellLink(path))
                        {
                            var targetPath = Path.GetFullPath(shellLink.Target);
                            if (string.Equals(fullPath, targetPath, StringComparison.OrdinalIgnoreCase))
                            {
                                if (shellLink.IconPath != iconPath || shellLink.IconIndex != 1)
                                {
                                    shellLink.IconPath = iconPath;
                                    shellLink.IconIndex = 1;
                                    shellLink.Save();
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure on one shortcut is logged as a warning and the loop moves on
                        // to the next path.
                        log.Warn("Could not upgrade shell icon", e);
                    }
                }
            }
        }

        IEnumerable<PathString> GetAppShortcutPaths()
        {
            yield return StartMenuShortcutPath;
            yield return operatingSystem.Environment.DesktopPath.Combine(clickOnceShortcutFileName);
        }

        IEnumerable<PathString> GetShellShortcutPaths()
        {
            yield return operatingSystem.Environment.ProgramsPath.Combine("Git Shell.lnk");
            yield return operatingSystem.Environment.DesktopPath.Combine("Git Shell.lnk");
        }

        void SaveShellLink(string path)
        {
            // Default shell link: launch argument --open-shell and icon index 1, the same index
            // UpgradeShellShortcutsIfNecessary expects.
            SaveShellLink(path, "--open-shell", "Open your preferred shell with Git enabled", 1);
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
            Justification = "ShellLink can dispose of its own properties")]
        void SaveShellLink(string path, string arguments, string description, int iconIndex)
        {
            try
            {
                var link = operatingSystem.GetFile(path);
                // Nothing is created when the containing folder is missing, for example a Desktop
                // folder that does not exist; the case is only logged.
                if (link.Directory == null || !link.Directory.Exists)
                {
                    log.Warn(CultureInfo.InvariantCulture, "Can't find the directory '{0}'containing the app shortcut", path);
                    return;
                }
                using (IShellLink shellLink = operatingSystem.CreateShellLink())
                {
                    // The link targets the application-data reference file, not an executable, and
                    // starts in the user profile directory.
                    shellLink.Target = AppDataShortcutPath;
                    shellLink.Arguments = arguments;
                    shellLink.Description = description;
                    shellLink.WorkingDirectory = operatingSystem.Environment.UserProfilePath;
                    shellLink.IconPath = Path.GetFullPath(Assembly.GetExecutingAssembly().Location);
                    shellLink.IconIndex = iconIndex;
                    log.Info(CultureInfo.InvariantCulture, "Saving the Git Shell shortcut {0}", link.FullName);
                    shellLink.Save(path);
                }
            }
            catch (Exception e)
            {
                log.Error(String.Format(CultureInfo.InvariantCulture, "Failed to create shortcut at {0}", path), e);
            }
        }

        public virtual string CreateGitHubClickOnceShortcut()
        {
            // Prefers copying the Start Menu reference file over the application-data one,
            // overwriting it, and returns the application-data path on success.
            IFile startMenuShortcutFile = operatingSystem.GetFile(StartMenuShortcutPath);
            if (startMenuShortcutFile.Exists)
            {
                try
                {
                    log.Info(CultureInfo.InvariantCulture, "Copying the Start Menu shortcut '{0}' to '{1}'",
                        StartMenuShortcutPath, AppDataShortcutPath);
                    startMenuShortcutFile.CopyTo(AppDataShortcutPath, true);

                    return AppDataShortcutPath;
                }
                catch (IOException e)
                {
                    log.Error("Error occurred copying the start menu shortcut", e);
                    // When the copy fails but a file is already in place, that file is kept and
                    // its path returned; otherwise control falls through to writing new content.
                    if (operatingSystem.FileExists(AppDataShortcutPath))
                    {
                        return AppDataShortcutPath;
                    }
                    // this might happen due to perms issues etc
                    // just fallback to creating a ClickOnce shortcut
                }
            }

            log.Warn(CultureInfo.InvariantCulture, "Start Menu Shortcut File '{0}' does not exist.", StartMenuShortcutPath);

            var activationUri = AppContext.ActivationUri;
            // The content is the activation URI followed by a fixed fragment naming the deployment
            // manifest, culture, token and processor architecture; it is written as UTF-16 through
            // Encoding.Unicode.
            var clickOnceShortcutContent = string.Format(CultureInfo.CurrentCulture,
                "{0}#GitHub.application, Culture=neutral, PublicKeyToken=317444273a93ac29, processorArchitecture=x86",
                activationUri);

            log.Info(CultureInfo.InvariantCulture, "Creating ClickOnce shortcut '{0}'", AppDataShortcutPath);

            try
            {
                operatingSystem.GetFile(AppDataShortcutPath).WriteAllText(clickOnceShortcutContent, Encoding.Unicode);
            }
            catch (Exception e)
            {
                log.Error("Failed to write contents to ClickOnce shortcut", e);
                // Null signals that no reference file could be produced; InstallShortcuts and
                // UpgradeIfNecessary ignore the return value.
                return null;
            }

            return AppDataShortcutPath;
        }
    }
}
