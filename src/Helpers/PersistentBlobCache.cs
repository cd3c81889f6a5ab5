using System;
using System.IO;

namespace GitHub.Helpers
{
    /// <summary>
    /// Where the shared caches live: one folder each for the local-machine, user-account and secure
    /// caches under the program's local application-data folder.
    /// </summary>
    public static class PersistentBlobCache
    {
        public const string LocalMachineFileName = "blobs.db";
        public const string UserAccountFileName = "userblobs.db";
        public const string SecureFileName = "secret.db";

        public static string ApplicationDataPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GitHub"); }
        }

        public static string GetLocalMachineCachePath()
        {
            return Path.Combine(ApplicationDataPath, "LocalMachine");
        }

        public static string GetUserAccountCachePath()
        {
            return Path.Combine(ApplicationDataPath, "UserAccount");
        }

        public static string GetSecureCachePath()
        {
            return Path.Combine(ApplicationDataPath, "Secure");
        }
    }
}
