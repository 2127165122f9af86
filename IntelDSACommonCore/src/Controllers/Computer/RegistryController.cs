using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// Reads and writes registry keys and string values.
    /// </summary>
    public class RegistryController
    {
        /// <summary>
        /// Opens an existing key, or null when it does not exist.
        /// </summary>
        public RegistryKey GetRegistryKey(RegistryHive hive, string key, bool use64BitView, bool writable)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, use64BitView ? RegistryView.Registry64 : RegistryView.Default))
            {
                return baseKey.OpenSubKey(key, writable);
            }
        }

        /// <summary>
        /// The value as a string, or null when the key or value is missing.
        /// </summary>
        public string GetStringValue(RegistryHive hive, string key, string name)
        {
            using (RegistryKey registryKey = GetRegistryKey(hive, key, true, false))
            {
                return registryKey?.GetValue(name)?.ToString();
            }
        }

        /// <summary>
        /// Writes the value, creating the key when it is missing.
        /// </summary>
        public void SetStringValue(RegistryHive hive, string key, string name, string value)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            using (RegistryKey registryKey = baseKey.CreateSubKey(key))
            {
                registryKey.SetValue(name, value, RegistryValueKind.String);
            }
        }
    }
}
