/*
 * Host cache for a fixed host that hands out the shared global blob caches. Dispose does nothing,
 * so those shared caches stay open for other users.
 */
using GitHub.Helpers;
using Akavache;

namespace GitHub.SampleData
{
    public sealed class HostCacheDesigner : IHostCache
    {
        public string Host
        {
            get { return "github.com"; }
        }

        public IBlobCache UserAccount
        {
            get { return BlobCache.UserAccount; }
        }

        public IBlobCache LocalMachine
        {
            get { return BlobCache.LocalMachine; }
        }

        public void Dispose() { }
    }
}
