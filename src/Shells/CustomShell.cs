/*
 * Starts the program named in the user's custom shell setting, with no arguments, in the given
 * folder, or in the user profile folder when none is given. It reuses the PowerShell class's
 * launcher so the returned process is looked up by id. When no custom shell is set it starts
 * nothing and returns null.
 */
using System.ComponentModel.Composition;
using GitHub.IO;
using GitHub.Models;

namespace GitHub.Shells
{
    /// <summary>
    /// The program the user chose in the options (UserSettings.CustomShell).
    /// </summary>
    [Export(typeof(IShell))]
    [ExportMetadata("Name", "Custom")]
    [ExportMetadata("Order", 1)]
    [ExportMetadata("IsFallBack", false)]
    public class CustomShell : IShell
    {
        readonly IOperatingSystem operatingSystem;
        readonly IProcessLocator processLocator;
        readonly IUserSettingsModel settings;

        [ImportingConstructor]
        public CustomShell(IOperatingSystem operatingSystem, IProcessLocator processLocator, IUserSettingsModel settings)
        {
            this.operatingSystem = operatingSystem;
            this.processLocator = processLocator;
            this.settings = settings;
        }

        public IProcess Start(string workingDirectory)
        {
            if (string.IsNullOrEmpty(settings.CustomShell))
            {
                return null;
            }
            return PowerShell.Start(settings.CustomShell, "", workingDirectory ?? operatingSystem.Environment.UserProfilePath, processLocator);
        }
    }
}
