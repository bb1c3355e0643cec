// Part of Ellavan.IUT.Library, missing from the tree and written from its caller (005
// InactiveUserReportMailer): the task's managed object and the tracker's registry settings.
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace Ellavan.IUT.Library
{
    public static class HelperFunc
    {
        /// <summary>The tracker's settings key (its name is inferred: the product's installer is not in the tree).</summary>
        public const string RegistryKey = @"SOFTWARE\EllaVan\Inactive User Tracker";

        /// <summary>The managed object of an inactive-user task is its domain.</summary>
        public static string GetManagedObjectName(CTaskInfo taskInfo)
        {
            return taskInfo.strDomainName;
        }

        /// <summary>A value under HKLM\<see cref="RegistryKey"/>, or null where the key or value is missing or can't be read.</summary>
        public static object GetRegistryValue(string name)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryKey))
                    return key == null ? null : key.GetValue(name);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Registry value {0} can't be read: {1}", name, ex.Message);
                return null;
            }
        }
    }
}
