// Stand-in for Akavache 4.x (with the 3.x GetObjectAsync name): the cache contracts, the static default
// caches, the object and login extension methods. Values are Newtonsoft.Json text; operations run at once
// and hand back a finished observable (the value, or the error through OnError).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Reflection;
using System.Text;
using Akavache.Sqlite3;
using Newtonsoft.Json;

namespace Akavache
{
    public interface IBlobCache : IDisposable
    {
        IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null);
        // Errors with KeyNotFoundException for a missing or expired key.
        IObservable<byte[]> Get(string key);
        IObservable<IEnumerable<string>> GetAllKeys();
        IObservable<Unit> Invalidate(string key);
        IObservable<Unit> InvalidateAll();
        IObservable<Unit> Flush();
    }

    public interface ISecureBlobCache : IBlobCache
    {
    }

    public class LoginInfo
    {
        public LoginInfo(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; private set; }
        public string Password { get; private set; }
    }

    /// <summary>
    /// Only LocalMachine and UserAccount exist in this stub, and neither can be replaced.
    /// Akavache's BlobCache also offers Secure and InMemory and lets each cache be set.
    /// </summary>
    public static class BlobCache
    {
        static readonly Lazy<IBlobCache> localMachine = new Lazy<IBlobCache>(() =>
            new SQLitePersistentBlobCache(DefaultPath(Environment.SpecialFolder.LocalApplicationData, "blobs.db")));
        static readonly Lazy<IBlobCache> userAccount = new Lazy<IBlobCache>(() =>
            new SQLitePersistentBlobCache(DefaultPath(Environment.SpecialFolder.ApplicationData, "userblobs.db")));

        public static IBlobCache LocalMachine
        {
            get { return localMachine.Value; }
        }

        public static IBlobCache UserAccount
        {
            get { return userAccount.Value; }
        }

        static string DefaultPath(Environment.SpecialFolder folder, string fileName)
        {
            var entry = Assembly.GetEntryAssembly();
            var application = entry != null ? entry.GetName().Name : "Akavache";
            return Path.Combine(Environment.GetFolderPath(folder), application, "BlobCache", fileName);
        }
    }

    public static class JsonSerializationMixin
    {
        public static IObservable<Unit> InsertObject<T>(this IBlobCache cache, string key, T value, DateTimeOffset? absoluteExpiration = null)
        {
            byte[] data;
            try
            {
                data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
            }
            catch (Exception ex)
            {
                return Observable.Throw<Unit>(ex);
            }
            return cache.Insert(key, data, absoluteExpiration);
        }

        public static IObservable<T> GetObject<T>(this IBlobCache cache, string key)
        {
            return cache.Get(key).Select(data => JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data)));
        }

        // Keys are stored without a type prefix, so noTypePrefix changes nothing.
        public static IObservable<T> GetObjectAsync<T>(this IBlobCache cache, string key, bool noTypePrefix = false)
        {
            return cache.GetObject<T>(key);
        }

        // A value that can't be read (missing, expired or unreadable) is fetched and stored.
        public static IObservable<T> GetOrFetchObject<T>(this IBlobCache cache, string key, Func<IObservable<T>> fetchFunc, DateTimeOffset? absoluteExpiration = null)
        {
            return cache.GetObject<T>(key).Catch<T, Exception>(_ =>
                fetchFunc().SelectMany(value => cache.InsertObject(key, value, absoluteExpiration).Select(__ => value)));
        }
    }

    public static class LoginMixin
    {
        public static IObservable<Unit> SaveLogin(this ISecureBlobCache cache, string user, string password, string host = "default")
        {
            return cache.InsertObject("login:" + host, new LoginInfo(user, password));
        }

        public static IObservable<LoginInfo> GetLoginAsync(this ISecureBlobCache cache, string host = "default")
        {
            return cache.GetObject<LoginInfo>("login:" + host);
        }

        public static IObservable<Unit> EraseLogin(this ISecureBlobCache cache, string host = "default")
        {
            return cache.Invalidate("login:" + host);
        }
    }
}
