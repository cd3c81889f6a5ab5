using System;
using System.Linq.Expressions;
using System.Reactive;
using Akavache;

namespace GitHub.Helpers
{
    /// <summary>
    /// The caches that every host shares: the user's, the machine's and the encrypted one (logins).
    /// </summary>
    public interface ISharedCache : IDisposable
    {
        IBlobCache UserAccount { get; }
        IBlobCache LocalMachine { get; }
        ISecureBlobCache Secure { get; }

        /// <summary>
        /// While subscribed, stores the property's value (mapped by toCache) each time it changes.
        /// </summary>
        IObservable<Unit> BindPropertyToCache<TObj, TProp, TCache>(TObj source, Expression<Func<TObj, TProp>> property, Func<TProp, TCache> toCache);

        /// <summary>
        /// On subscription sets the property from the stored value (the default when nothing is
        /// stored), then keeps storing it as BindPropertyToCache does.
        /// </summary>
        IObservable<Unit> RestoreAndBindPropertyToCache<TObj, TProp, TCache>(TObj source, Expression<Func<TObj, TProp>> property, Func<TProp, TCache> toCache, Func<TCache, TProp> fromCache, TCache defaultValue);

        IObservable<Unit> RestoreAndBindPropertyToCache<TObj, TProp>(TObj source, Expression<Func<TObj, TProp>> property, TProp defaultValue);

        IObservable<bool> GetStaffMode();
        void SetStaffMode(bool isStaffMode);
    }
}
