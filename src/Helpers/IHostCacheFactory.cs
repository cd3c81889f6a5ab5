/*
 * Declares a disposable factory that creates an IHostCache from a HostAddress.
 */
using System;
using GitHub.Api;
using GitHub.Primitives;

namespace GitHub.Helpers
{
    public interface IHostCacheFactory : IDisposable
    {
        IHostCache Create(HostAddress hostAddress);
    }
}
