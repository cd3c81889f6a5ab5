/*
 * Creates Akavache SQLite blob caches, plain or encrypted, at a given file path, after first
 * trying to create the file's parent directory. One shared instance is exported through MEF as
 * IBlobCacheFactory. Directory creation goes through the injected IOperatingSystem abstraction
 * rather than the file system directly.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using Akavache;
using Akavache.Sqlite3;
using GitHub.IO;
using NLog;

namespace GitHub.Helpers
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IBlobCacheFactory))]
    public class SqlitePersistentBlobCacheFactory : IBlobCacheFactory
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly IOperatingSystem operatingSystem;

        [ImportingConstructor]
        public SqlitePersistentBlobCacheFactory(IOperatingSystem operatingSystem)
        {
            Ensure.ArgumentNotNull(operatingSystem, nameof(operatingSystem));

            this.operatingSystem = operatingSystem;
        }

        public IBlobCache CreateBlobCache(string path)
        {
            Ensure.ArgumentNotNull(path, nameof(path));

            // The directory is handled before the cache is constructed, so the cache file has a
            // folder to live in.
            EnsureParentDirectoryExists(path);
            return new SQLitePersistentBlobCache(path);
        }

        public ISecureBlobCache CreateSecureBlobCache(string path)
        {
            Ensure.ArgumentNotNull(path, nameof(path));

            EnsureParentDirectoryExists(path);
            // Takes the same steps as CreateBlobCache but returns the encrypted SQLite cache type.
            return new SQLiteEncryptedBlobCache(path);
        }

        void EnsureParentDirectoryExists(string path)
        {
            var parentDir = Path.GetDirectoryName(path);

            // An IOException here is logged and swallowed, so cache construction still goes ahead,
            // and any failure from the missing folder appears there instead.
            try
            {
                operatingSystem.GetDirectory(Path.GetDirectoryName(path)).Create();
            }
            catch (IOException ex)
            {
                log.Error(string.Format(CultureInfo.InvariantCulture,
                    "Failed to create directory '{0}'", parentDir), ex);
            }
        }
    }
}
