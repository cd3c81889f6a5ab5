using System.Configuration;

namespace GitHub.Properties
{
    /// <summary>
    /// The program's per-user settings file (user.config), where the main window's placement is kept.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string WindowPlacement
        {
            get { return (string)this["WindowPlacement"]; }
            set { this["WindowPlacement"] = value; }
        }
    }
}
