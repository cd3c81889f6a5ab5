// Stand-in for Akavache.Sqlite3 4.x (SQLitePersistentBlobCache, SQLiteEncryptedBlobCache) and
// Akavache.Sqlite3.Internal.SQLiteException. No SQLite: the store is one JSON file at the given path holding
// key -> {bytes, expiry}, read on first use and rewritten after every change. The encrypted store protects
// each value with ProtectedData for the current user. A store file that can't be read or written surfaces
// as SQLiteException, the error the callers expect from the storage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Security.Cryptography;
using Akavache.Sqlite3.Internal;
using Newtonsoft.Json;

namespace Akavache.Sqlite3
{
    public class SQLitePersistentBlobCache : IBlobCache
    {
        readonly string path;
        readonly object gate = new object();
        Dictionary<string, Entry> entries;
        bool dirty;

        public SQLitePersistentBlobCache(string path)
        {
            this.path = path;
        }

        public IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null)
        {
            return Change(store => store[key] = new Entry { Value = Protect(data), Expires = absoluteExpiration });
        }

        public IObservable<byte[]> Get(string key)
        {
            return Run(() =>
            {
                Entry entry;
                if (!Load().TryGetValue(key, out entry) || IsExpired(entry))
                    throw new KeyNotFoundException("The given key '" + key + "' was not present in the cache.");
                return Unprotect(entry.Value);
            });
        }

        public IObservable<IEnumerable<string>> GetAllKeys()
        {
            return Run(() => (IEnumerable<string>)Load().Where(x => !IsExpired(x.Value)).Select(x => x.Key).ToList());
        }

        public IObservable<Unit> Invalidate(string key)
        {
            return Change(store => store.Remove(key));
        }

        public IObservable<Unit> InvalidateAll()
        {
            return Change(store => store.Clear());
        }

        public IObservable<Unit> Flush()
        {
            return Run(() =>
            {
                Save();
                return Unit.Default;
            });
        }

        /// <summary>
        /// In this stub, Dispose only writes pending changes and leaves the store usable.
        /// Akavache's SQLite caches instead fail every later operation with
        /// ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            lock (gate)
            {
                Save();
            }
        }

        protected virtual byte[] Protect(byte[] data)
        {
            return data;
        }

        protected virtual byte[] Unprotect(byte[] data)
        {
            return data;
        }

        static bool IsExpired(Entry entry)
        {
            return entry.Expires.HasValue && entry.Expires.Value <= DateTimeOffset.Now;
        }

        IObservable<Unit> Change(Action<Dictionary<string, Entry>> change)
        {
            return Run(() =>
            {
                change(Load());
                dirty = true;
                Save();
                return Unit.Default;
            });
        }

        IObservable<T> Run<T>(Func<T> operation)
        {
            try
            {
                lock (gate)
                {
                    return Observable.Return(operation());
                }
            }
            catch (Exception ex)
            {
                return Observable.Throw<T>(ex);
            }
        }

        Dictionary<string, Entry> Load()
        {
            if (entries != null)
                return entries;
            try
            {
                entries = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(path)) ?? new Dictionary<string, Entry>()
                    : new Dictionary<string, Entry>();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is JsonException)
            {
                throw new SQLiteException("Could not read the cache file '" + path + "'.", ex);
            }
            return entries;
        }

        void Save()
        {
            if (!dirty)
                return;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.WriteAllText(path, JsonConvert.SerializeObject(entries));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new SQLiteException("Could not write the cache file '" + path + "'.", ex);
            }
            dirty = false;
        }

        internal sealed class Entry
        {
            public byte[] Value { get; set; }
            public DateTimeOffset? Expires { get; set; }
        }
    }

    public class SQLiteEncryptedBlobCache : SQLitePersistentBlobCache, ISecureBlobCache
    {
        public SQLiteEncryptedBlobCache(string path) : base(path)
        {
        }

        protected override byte[] Protect(byte[] data)
        {
            return ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);
        }

        protected override byte[] Unprotect(byte[] data)
        {
            return ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);
        }
    }
}

namespace Akavache.Sqlite3.Internal
{
    public class SQLiteException : Exception
    {
        public SQLiteException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
