// Part of the product's EllaVanLib assembly, missing from the tree: the product settings read from the
// registry, as 011 Ellavan.ADA.Common.DB_Utils reads them (HKLM\SOFTWARE\Ellavan\<short product
// name>\<product>; under Mono the registry lives in $MONO_REGISTRY_PATH).
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace EllaVanLib
{
    public static class DB_Utils
    {
        /// <summary>The value; null when the key or value is missing, empty on a read error.</summary>
        public static object GetRegistryDBSetting(string product, string fullProductName, string settingName)
        {
            string shortName = fullProductName ?? string.Empty;
            if (shortName.StartsWith("Ellavan ", StringComparison.CurrentCultureIgnoreCase))
                shortName = shortName.Remove(0, 8);
            string path = "SOFTWARE\\Ellavan\\" + shortName + (string.IsNullOrEmpty(product) ? string.Empty : "\\" + product);
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path, false))
                    return key == null ? null : key.GetValue(settingName);
            }
            catch (Exception)
            {
                Trace.TraceError("Can't read '" + settingName + "' value from HKEY_LOCAL_MACHINE\\" + path);
                return string.Empty;
            }
        }
    }
}
