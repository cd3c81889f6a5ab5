using System;

namespace GitHub.Helpers
{
    public interface IRegistryKey : IDisposable
    {
        /// <summary>
        /// Null when the key cannot be created.
        /// </summary>
        IRegistryKey CreateSubKey(string subKey);

        /// <summary>
        /// Null when the key does not exist.
        /// </summary>
        IRegistryKey OpenSubKey(string subKey, bool writable);

        void DeleteSubKeyTree(string subKey);
        object GetValue(string name);
        void SetValue(string name, object value);

        /// <summary>
        /// True when the sub key exists and one of its values (the default one included) is the
        /// given value.
        /// </summary>
        bool ValueExistsAtSubKey(string subKey, object value);
    }
}
