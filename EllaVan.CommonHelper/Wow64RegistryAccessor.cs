// Part of EllaVan.CommonHelper, missing from the tree and written from its callers (031).
using System;
using System.Globalization;
using Microsoft.Win32;

namespace EllaVan.CommonHelper
{
    /// <summary>
    /// Reads and writes values of a key under HKEY_LOCAL_MACHINE in the machine's own (64-bit) view,
    /// so that a 32-bit process sees the same values as a 64-bit one. Each Try method returns false
    /// instead of throwing when the key or value is missing or cannot be read or written.
    /// Under Mono the hive is a folder: $MONO_REGISTRY_PATH/LocalMachine (default /etc/mono/registry).
    /// </summary>
    public static class Wow64RegistryAccessor
    {
        public static bool TryGetValue<T>(string keyPath, string valueName, out T value)
        {
            value = default(T);
            try
            {
                using (var baseKey = OpenBaseKey())
                using (var key = baseKey.OpenSubKey(keyPath, false))
                {
                    object stored = key?.GetValue(valueName);
                    if (stored == null)
                        return false;
                    value = stored is T typed ? typed : (T)Convert.ChangeType(stored, typeof(T), CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception e) when (e is System.Security.SecurityException || e is UnauthorizedAccessException || e is System.IO.IOException
                || e is InvalidCastException || e is FormatException || e is OverflowException)
            {
                return false;
            }
        }

        public static bool TrySetValue<T>(string keyPath, string valueName, T value)
        {
            try
            {
                using (var baseKey = OpenBaseKey())
                using (var key = baseKey.CreateSubKey(keyPath))
                {
                    key.SetValue(valueName, value);
                    return true;
                }
            }
            catch (Exception e) when (e is System.Security.SecurityException || e is UnauthorizedAccessException || e is System.IO.IOException || e is ArgumentException)
            {
                return false;
            }
        }

        public static bool TryDeleteValue(string keyPath, string valueName)
        {
            try
            {
                using (var baseKey = OpenBaseKey())
                using (var key = baseKey.OpenSubKey(keyPath, true))
                {
                    if (key == null || key.GetValue(valueName) == null)
                        return false;
                    key.DeleteValue(valueName);
                    return true;
                }
            }
            catch (Exception e) when (e is System.Security.SecurityException || e is UnauthorizedAccessException || e is System.IO.IOException || e is ArgumentException)
            {
                return false;
            }
        }

        static RegistryKey OpenBaseKey()
        {
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Default);
        }
    }
}
