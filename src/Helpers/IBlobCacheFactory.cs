using Akavache;

namespace GitHub.Helpers
{
    /// <summary>
    /// Opens the persistent caches kept in files on disk.
    /// </summary>
    public interface IBlobCacheFactory
    {
        IBlobCache CreateBlobCache(string path);
        ISecureBlobCache CreateSecureBlobCache(string path);
    }
}
