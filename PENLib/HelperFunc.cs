// Part of PENLib, missing from the tree and written from its callers (137 PEN provider): where the
// notifier keeps its files and its per-domain registry options. The folder is the data folder
// ELLAVAN_AUDITCORE_DATA names (as Ellavan.AuditCore and ELMLib read it), else EllaVan in the machine's
// common data; the registry key's name is inferred (the product's installer is not in the tree).
using System;
using System.IO;
using Microsoft.Win32;

namespace PENLib
{
    public static class HelperFunc
    {
        public const string RegistryKey = @"SOFTWARE\EllaVan\Password Expiration Notifier";

        private static string DataFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("ELLAVAN_AUDITCORE_DATA");
                return string.IsNullOrEmpty(folder)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "EllaVan")
                    : folder;
            }
        }

        /// <summary>The folder of a product (by its name) in the data folder.</summary>
        public static string GetPath(string productName)
        {
            return Path.Combine(DataFolder, productName);
        }

        /// <summary>The folder of the tasks' settings files: &lt;data&gt;/PEN/Configuration.</summary>
        public static string GetConsoleDefaultPath()
        {
            return Path.Combine(DataFolder, "PEN", "Configuration");
        }

        /// <summary>A value under HKLM\<see cref="RegistryKey"/>\&lt;key&gt; (a domain's name), or null where it is missing.</summary>
        public static object GetRegistryValue(string key, string name)
        {
            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(RegistryKey + "\\" + key))
                return regKey == null ? null : regKey.GetValue(name);
        }

        public static void SetRegistryValue(string key, string name, object value)
        {
            using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey(RegistryKey + "\\" + key))
                regKey.SetValue(name, value);
        }
    }

    /// <summary>The notifier's process-wide state, set by the console's pages.</summary>
    public static class Program
    {
        /// <summary>The product holds a full licence (the pages set it from EllaVanLib.AD_Utils.IsFullVersion).</summary>
        public static bool MbFullVersion;

        /// <summary>PENLib runs inside the console, not as the notifier's engine.</summary>
        public static bool IsConsoleRun;
    }
}
