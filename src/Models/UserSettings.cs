/*
 * Per-user preferences stored under CacheKey, covering the repository base directory, gitignore
 * and shell choices, wizard and tutorial flags, usage reporting, theme, and developer paths. The
 * constructor supplies defaults for usage reporting, theme and developer paths. Every other member
 * starts as null or false until set or loaded.
 */
using System.Runtime.Serialization;

namespace GitHub.Models
{
    public class UserSettings
    {
        public const string CacheKey = "__UserSettings__";

        public UserSettings()
        {
            // The defaults are usage reporting on, theme "Default" and developer paths enabled.
            SendUsageData = true;
            Theme = "Default";  //we can wait until file is deserialized, but this ensures we have a value.
            DeveloperPathsEnabled = true;
        }

        [DataMember]
        public string BaseRepositoryDirectory { get; set; }

        [DataMember]
        public string DefaultGitIgnoreFile { get; set; }

        [DataMember]
        public string CustomShell { get; set; }

        [DataMember]
        public string DefaultGitShell { get; set; }

        [DataMember]
        public bool HasRunWelcomeWizard { get; set; }

        [DataMember]
        public bool HasSeenTutorial { get; set; }

        [DataMember]
        public bool SendUsageData { get; set; }

        [DataMember]
        public string Theme { get; set; }

        [DataMember]
        public bool DeveloperPathsEnabled { get; set; }
    }
}
