/*
 * Builds the user-account, local-machine and secure caches from the injected factory and exposes
 * them as properties. The local-machine cache persists view-model properties: a restore reads the
 * stored value once, writes it into the property by reflection, and then binds, so every later
 * distinct value is stored again. Staff mode reads as false when it is missing or unreadable.
 * Dispose disposes all three caches.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Reflection;
using Akavache;
using NLog;
using ReactiveUI;

namespace GitHub.Helpers
{
    /// <summary>
    /// Opens the three shared caches in their folders (see PersistentBlobCache). Bound properties
    /// are kept in the local-machine cache under "TypeName.PropertyName"; staff mode is kept in the
    /// user-account cache.
    /// </summary>
    [Export(typeof(ISharedCache))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SharedCache : ISharedCache
    {
        /// <summary>
        /// Key of the staff-mode flag in the user-account cache.
        /// </summary>
        const string staffModeKey = "StaffMode";
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        [ImportingConstructor]
        public SharedCache(IBlobCacheFactory blobCacheFactory)
        {
            Ensure.ArgumentNotNull(blobCacheFactory, nameof(blobCacheFactory));

            // Each file sits in its own folder, for example the user-account cache is userblobs.db
            // under the UserAccount folder beneath the application-data path.
            UserAccount = blobCacheFactory.CreateBlobCache(
                Path.Combine(PersistentBlobCache.GetUserAccountCachePath(), PersistentBlobCache.UserAccountFileName));
            LocalMachine = blobCacheFactory.CreateBlobCache(
                Path.Combine(PersistentBlobCache.GetLocalMachineCachePath(), PersistentBlobCache.LocalMachineFileName));
            Secure = blobCacheFactory.CreateSecureBlobCache(
                Path.Combine(PersistentBlobCache.GetSecureCachePath(), PersistentBlobCache.SecureFileName));
        }

        public IBlobCache UserAccount { get; private set; }
        public IBlobCache LocalMachine { get; private set; }
        public ISecureBlobCache Secure { get; private set; }

        public IObservable<Unit> BindPropertyToCache<TObj, TProp, TCache>(TObj source, Expression<Func<TObj, TProp>> property, Func<TProp, TCache> toCache)
        {
            // The property must be a plain member access such as x => x.Name, because GetCacheKey
            // casts the body to MemberExpression. WhenAny also yields the current value when
            // subscribed, so binding stores it at once. DistinctUntilChanged compares the
            // converted values, not the property values.
            var key = GetCacheKey(property);

            // A value that can't be stored is logged and the binding goes on.
            return source.WhenAny(property, x => toCache(x.Value))
                .DistinctUntilChanged()
                .SelectMany(value => LocalMachine.InsertObject(key, value)
                    .Catch<Unit, Exception>(ex =>
                    {
                        log.Warn(ex, CultureInfo.InvariantCulture, "Failed to store '{0}' in the cache", key);
                        return Observable.Empty<Unit>();
                    }));
        }

        public IObservable<Unit> RestoreAndBindPropertyToCache<TObj, TProp, TCache>(TObj source, Expression<Func<TObj, TProp>> property, Func<TProp, TCache> toCache, Func<TCache, TProp> fromCache, TCache defaultValue)
        {
            var key = GetCacheKey(property);
            // The member must be a writable property, since it is cast to PropertyInfo and set
            // through SetValue. Defer reads the cache anew on each subscription. Binding starts
            // only after the property is set, so the restored value is the first one stored again.
            var propertyInfo = (PropertyInfo)((MemberExpression)property.Body).Member;

            // Nothing stored (or nothing readable) restores the default.
            return Observable.Defer(() => LocalMachine.GetObject<TCache>(key))
                .Catch<TCache, Exception>(_ => Observable.Return(defaultValue))
                .Do(cached => propertyInfo.SetValue(source, fromCache(cached), null))
                .SelectMany(_ => BindPropertyToCache(source, property, toCache));
        }

        public IObservable<Unit> RestoreAndBindPropertyToCache<TObj, TProp>(TObj source, Expression<Func<TObj, TProp>> property, TProp defaultValue)
        {
            // Identity conversions: the property's own type is stored as it is.
            return RestoreAndBindPropertyToCache(source, property, x => x, x => x, defaultValue);
        }

        public IObservable<bool> GetStaffMode()
        {
            // Any read error, including a key that was never stored, gives false.
            return UserAccount.GetObject<bool>(staffModeKey)
                .Catch<bool, Exception>(_ => Observable.Return(false));
        }

        public void SetStaffMode(bool isStaffMode)
        {
            // The caller does not wait for the write; a failure is only logged.
            UserAccount.InsertObject(staffModeKey, isStaffMode)
                .Subscribe(_ => { }, ex => log.Warn(ex, "Failed to store staff mode"));
        }

        public void Dispose()
        {
            UserAccount.Dispose();
            LocalMachine.Dispose();
            Secure.Dispose();
        }

        static string GetCacheKey<TObj, TProp>(Expression<Func<TObj, TProp>> property)
        {
            // For a property Name on a type Foo.Bar, this gives the key "Foo.Bar.Name".
            return typeof(TObj).FullName + "." + ((MemberExpression)property.Body).Member.Name;
        }
    }
}
