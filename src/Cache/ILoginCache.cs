/*
 * Declares per-host storage of a user and password pair. Reading yields a LoginInfo, while saving,
 * erasing and flushing each return a Unit observable.
 */
using System;
using System.Reactive;
using Akavache;
using GitHub.Primitives;

namespace GitHub.Cache
{
    public interface ILoginCache
    {
        IObservable<LoginInfo> GetLoginAsync(HostAddress hostAddress);
        IObservable<Unit> SaveLogin(string user, string password, HostAddress hostAddress);
        IObservable<Unit> EraseLogin(HostAddress hostAddress);
        IObservable<Unit> Flush();
    }
}
