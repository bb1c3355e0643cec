/*
 * Reads and writes per-product settings under HKEY_LOCAL_MACHINE. It chooses between the plain
 * SOFTWARE path and the Wow6432Node path from the operating system's bitness and the process's
 * pointer size. Paths come from two templates filled with a short product name and a product
 * argument. The public setting methods shorten the full product name with GetShortProductName,
 * then open the key, or create it for writing, through the helpers above them, and swallow
 * registry errors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Microsoft.Win32;

using Ellavan.ADA.Common.Resources;
using Ellavan.Common.Services.Native;

namespace Ellavan.ADA.Common
{
    public class DB_Utils
    {
        /// <summary>
        /// Detected once in the static constructor and reused for every lookup.
        /// </summary>
        private static OSBits.Platform m_oBit;

        // "SOFTWARE\\Ellavan\\{0}\\{1}" Product name
        private static string s_REG_INSTALL_KEY_X86 = "SOFTWARE\\Ellavan\\{0}\\{1}";
        // "SOFTWARE\\Wow6432Node\\Ellavan\\{0}\\{1}" Product name 
        private static string s_REG_INSTALL_KEY_X64 = "SOFTWARE\\Wow6432Node\\Ellavan\\{0}\\{1}";

        static DB_Utils()
        {
            m_oBit = new OSBits().GetPlatform();
        }

#region GetOrCreateWorkedRegKey

        public static RegistryKey GetOrCreateWorkedRegistryKey(string shortProductName, string m_Product,
            RegistryKey baseKey)
        {
            string path32 = String.Format(s_REG_INSTALL_KEY_X86, shortProductName, m_Product);
            string path64 = String.Format(s_REG_INSTALL_KEY_X64, shortProductName, m_Product);
            return GetOrCreateWorkedRegistryKey(baseKey, path32, path64);
        }

        public static RegistryKey GetOrCreateWorkedRegistryKey(string shortProductName, string m_Product)
        {
            return GetOrCreateWorkedRegistryKey(shortProductName, m_Product, Microsoft.Win32.Registry.LocalMachine);
        }

        /// <summary>
        /// Uses the Wow6432Node path only for a 64-bit process on a 64-bit OS. A 32-bit process
        /// there, an x86 OS, or any other platform value takes the plain path. Under LocalMachine,
        /// WOW64 registry redirection sends the 32-bit process's plain path into Wow6432Node as
        /// well, so both kinds of process share one key.
        /// </summary>
        public static RegistryKey GetOrCreateWorkedRegistryKey(RegistryKey baseKey, string pattern32,
            string pattern64)
        {
            RegistryKey retVal = null;
            if (m_oBit == OSBits.Platform.x86)
            {
                // CreateSubKey opens the key if it exists and otherwise creates it along with any
                // missing parent levels.
                retVal =
                    baseKey.CreateSubKey(pattern32,
                        RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            else if (m_oBit == OSBits.Platform.x64)
            {
                if (IntPtr.Size == 8)
                {
                    retVal =
                    baseKey.CreateSubKey(pattern64,
                        RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
                else
                {
                    retVal =
                    baseKey.CreateSubKey(pattern32,
                        RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
            }
            else
            {
                retVal =
                    baseKey.CreateSubKey(pattern32,
                        RegistryKeyPermissionCheck.ReadWriteSubTree);
            }

            return retVal;
        }

#endregion



#region getOrUsetWorkedRegKey

        public static RegistryKey GetWorkedRegistryKey(string shortProductName, string m_Product, bool writable)
        {
            string path32 = String.Format(s_REG_INSTALL_KEY_X86, shortProductName, m_Product);
            string path64 = String.Format(s_REG_INSTALL_KEY_X64, shortProductName, m_Product);
            return GetWorkedRegistryKey(Microsoft.Win32.Registry.LocalMachine, path32, path64, writable);
        }

        /// <summary>
        /// Same path choice as GetOrCreateWorkedRegistryKey, but it only opens: a missing key
        /// yields null instead of being created.
        /// </summary>
        public static RegistryKey GetWorkedRegistryKey(RegistryKey baseKey, string pattern32with2args, string pattern64with2args, bool writable)
        {
            RegistryKey retVal = null;
            if (m_oBit == OSBits.Platform.x86)
            {
                retVal = baseKey.OpenSubKey(pattern32with2args, writable);
            }
            else if (m_oBit == OSBits.Platform.x64)
            {
                if (IntPtr.Size == 8)
                {
                    retVal = baseKey.OpenSubKey(pattern64with2args, writable);
                }
                else
                {
                    retVal = baseKey.OpenSubKey(pattern32with2args, writable);
                }
            }
            else
            {
                retVal = baseKey.OpenSubKey(pattern32with2args, writable);
            }

            return retVal;
        }

#endregion

        // Replacing of product name from new for backward comatibility 
        public static string GetShortProductName(string FullProductName)
        {
            // Null or empty input gives an empty string. The prefix test ignores case under the
            // current culture, so a lower-case prefix is stripped too; any other name is returned
            // unchanged.
            if (!String.IsNullOrEmpty(FullProductName))
            {
                // Removes the first 8 characters, the word without its trailing space, so
                // "Ellavan Auditor" becomes " Auditor" with a leading space.
                if (FullProductName.StartsWith("Ellavan ", StringComparison.CurrentCultureIgnoreCase))
                {
                    return FullProductName.Remove(0, 8);
                }
                return FullProductName;
            }


            return string.Empty;
        }

        /// <summary>
        /// Opens the key read-only first and creates it only when it is missing. The write goes
        /// through Registry.SetValue with the key's full name, so the read-only handle is enough. A
        /// null settingValue, or any exception, ends the call silently with no value written.
        /// </summary>
        public static void SetRegistryDBSetting(string product, string FullProductName, string settingName, object settingValue)
        {
            string shortProductName = GetShortProductName(FullProductName);
            RegistryKey registryKey = null;
            try
            {
                registryKey = GetWorkedRegistryKey(shortProductName, product, false);
                try
                {
                    if (registryKey == null)
                    {
                        registryKey = GetOrCreateWorkedRegistryKey(shortProductName, product);
                    }
                }
                catch (Exception)
                {
                }
                if (registryKey != null && settingValue != null)
                {
                    Microsoft.Win32.Registry.SetValue(registryKey.Name, settingName, settingValue);
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Has three outcomes: the stored value; null when the key or the value is missing; or
        /// String.Empty when opening or reading throws, which is also traced.
        /// </summary>
        public static Object GetRegistryDBSetting(string product, string FullProductName, string settingName)
        {
            RegistryKey registryKey = null;
            string shortProductName = GetShortProductName(FullProductName);
            Object retVal = String.Empty;

            try
            {
                registryKey = GetWorkedRegistryKey(shortProductName, product, false);

                retVal = (registryKey == null) ? null : registryKey.GetValue(settingName);
            }
            catch (Exception)
            {
                Trace.TraceError("Can't read '" + settingName + "' value from HKEY_LOCAL_MACHINE\\SOFTWARE\\Ellavan\\" + shortProductName +
                                 "\\" + product + " or HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Ellavan\\" + shortProductName + "\\" + product);
            }

            return retVal;
        }
    }
}
