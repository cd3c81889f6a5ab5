using System;
using System.Collections.Generic;

namespace GitHub.Extensions
{
    /// <summary>
    /// A dictionary that owns its values: a value is disposed when it is replaced, removed or
    /// cleared.
    /// </summary>
    public class DisposableDictionary<TKey, TValue> where TValue : IDisposable
    {
        readonly Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>();

        /// <summary>
        /// Sets a value made by <paramref name="createValue"/> for each key, disposing the one the
        /// key had before.
        /// </summary>
        public void AddOrReplaceRange(IEnumerable<TKey> keys, Func<TKey, TValue> createValue)
        {
            foreach (var key in keys)
            {
                Remove(key);
                items[key] = createValue(key);
            }
        }

        public void RemoveRange(IEnumerable<TKey> keys)
        {
            foreach (var key in keys)
            {
                Remove(key);
            }
        }

        public void Clear()
        {
            foreach (var value in items.Values)
            {
                value.Dispose();
            }
            items.Clear();
        }

        void Remove(TKey key)
        {
            TValue value;
            if (items.TryGetValue(key, out value))
            {
                items.Remove(key);
                value.Dispose();
            }
        }
    }
}
