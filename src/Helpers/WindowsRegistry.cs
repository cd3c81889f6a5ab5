/*
 * Exposes the current user's registry hive through IRegistryKey by wrapping each RegistryKey in a
 * private Key class. Subkey calls return new wrappers, or null wherever the registry gives null.
 * Disposing a wrapper disposes the key it holds.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.Win32;

namespace GitHub.Helpers
{
    [Export(typeof(IRegistry))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class WindowsRegistry : IRegistry
    {
        public IRegistryKey CurrentUser
        {
            // Each read gives a new wrapper around the same static hive key.
            get { return new Key(Microsoft.Win32.Registry.CurrentUser); }
        }

        sealed class Key : IRegistryKey
        {
            readonly RegistryKey key;

            public Key(RegistryKey key)
            {
                this.key = key;
            }

            public IRegistryKey CreateSubKey(string subKey)
            {
                return Wrap(key.CreateSubKey(subKey));
            }

            public IRegistryKey OpenSubKey(string subKey, bool writable)
            {
                // A missing subkey gives null, not a wrapper.
                return Wrap(key.OpenSubKey(subKey, writable));
            }

            public void DeleteSubKeyTree(string subKey)
            {
                // false: a missing subkey is no error.
                key.DeleteSubKeyTree(subKey, false);
            }

            public object GetValue(string name)
            {
                return key.GetValue(name);
            }

            public void SetValue(string name, object value)
            {
                key.SetValue(name, value);
            }

            public bool ValueExistsAtSubKey(string subKey, object value)
            {
                using (var sub = key.OpenSubKey(subKey))
                {
                    // True only if the subkey exists and one of its values equals value by
                    // object.Equals. Strings match by content, but boxed numbers must match in
                    // type as well, so int 1 does not equal long 1. The subkey is opened read-only
                    // and closed before the result returns.
                    return sub != null && sub.GetValueNames().Any(name => Equals(sub.GetValue(name), value));
                }
            }

            public void Dispose()
            {
                key.Dispose();
            }

            static IRegistryKey Wrap(RegistryKey registryKey)
            {
                // A null key passes through as null, so callers test for null as they would with
                // RegistryKey.
                return registryKey == null ? null : new Key(registryKey);
            }
        }
    }
}
