using System;
using Akavache;

namespace GitHub.Helpers
{
    /// <summary>
    /// The caches of one host (its repositories, users, ...), apart from every other host's.
    /// </summary>
    public interface IHostCache : IDisposable
    {
        string Host { get; }
        IBlobCache UserAccount { get; }
        IBlobCache LocalMachine { get; }
    }
}
