/*
 * Reads and writes registry values through RegistryKey, opening the hive's base key in the default
 * view on each call and disposing both keys before returning. No key stays open between calls, so
 * the methods can be called in any order. When the subkey is missing, reads return null, false or
 * an empty array instead of throwing.
 */
using Intel.DSA.CommonCore.Interfaces;
using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    public class BaseRegistryController : IRegistry
    {
        public object GetValue(RegistryHive hive, string keyPath, string valueName)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (var key = baseKey.OpenSubKey(keyPath))
            {
                // OpenSubKey returns null for a missing subkey, so the null-conditional gives null
                // whether the key or only the value is absent.
                return key?.GetValue(valueName);
            }
        }

        public void SetValue(RegistryHive hive, string keyPath, string valueName, object value)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (var key = baseKey.CreateSubKey(keyPath))
            {
                key.SetValue(valueName, value);
            }
        }

        public void SetIntvalue(RegistryHive hive, string keyPath, string valueName, int value)
        {
            // Passing a boxed Int32 makes RegistryKey.SetValue store a DWORD value.
            SetValue(hive, keyPath, valueName, value);
        }

        public bool KeyExists(RegistryHive hive, string keyPath)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (var key = baseKey.OpenSubKey(keyPath))
            {
                return key != null;
            }
        }

        public string[] GetSubKeyNames(RegistryHive hive, string keyPath)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (var key = baseKey.OpenSubKey(keyPath))
            {
                // A missing key gives an empty array, so callers can loop without a null check.
                return key?.GetSubKeyNames() ?? new string[0];
            }
        }
    }
}
