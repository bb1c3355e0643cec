/*
 * Reads and writes product settings through DB_Utils. A product code and a managed-object name are
 * joined into one path and passed with a sub-node and a key name. Overloads without a product code
 * look it up with FileFolderOperations.GetProviderProductCode and forward to the full overload.
 * String reads return null when a value is unset or cannot be converted. Integer reads use -1 for
 * "not set", and ProcessIntRegistryKey fills a caller's value only while it still holds -1.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.Common.Registry
{
    public class RegistryMethods
    {
        #region Wrappers

		public static void SetRegistryKey(string managedObject, string subNode, string keyName, string keyValue)
        {
            string providerProductCode = FileFolderOperations.GetProviderProductCode();
            SetRegistryKey(managedObject, subNode, providerProductCode, keyName, keyValue);
        }

		public static void SetRegistryKey(string managedObject, string subNode, string productCode, string keyName, string keyValue)
        {
			// For example, productCode "P" and managedObject "M" give "P\M" on Windows; an empty
			// managedObject gives just "P".
			string productManagedObject = Path.Combine(productCode, managedObject);
			// Convert.ToInt32 throws on text that is not a whole number in Int32 range, so only
			// integer values can be stored this way.
			DB_Utils.SetRegistryDBSetting(subNode, productManagedObject, keyName, Convert.ToInt32(keyValue));
        }

		public static string GetRegistryKey(string managedObject, string subNode, string productCode, string keyName)
        {
            string keyValue = null;
			string productManagedObject = Path.Combine(productCode, managedObject);
			object value = DB_Utils.GetRegistryDBSetting(subNode, productManagedObject, keyName);
			if (value != null)
			{
				try
				{
					keyValue = Convert.ToString(value);
				}
				catch
				{
					keyValue = null; // some error reading
				}
			}
            return keyValue;
        }

        public static string GetRegistryKey(string managedObject, string subNode, string keyName)
        {
            string providerProductCode = FileFolderOperations.GetProviderProductCode();
            return GetRegistryKey (managedObject, subNode, providerProductCode, keyName);
        }

		public static bool CheckRegistryKey(string managedObject, string subNode, string productCode, string keyName, string checkValue)
        {
			string keyValue = GetRegistryKey(managedObject, subNode, productCode, keyName);
            // The comparison ignores case, so "TRUE" matches "true"; an unset key never matches,
            // even when checkValue is null.
            return (keyValue != null && String.Compare(keyValue, checkValue, true) == 0);
        }


        public static bool CheckRegistryKey(string managedObject, string subNode, string keyName, string checkValue)
        {
            string providerProductCode = FileFolderOperations.GetProviderProductCode();
			return CheckRegistryKey(managedObject, subNode, providerProductCode, keyName, checkValue);
        }

        #endregion

        public static string GetEncodedManagedObjectName(string mo)
        {
            string domain = mo;
            string encodedDomain = FileFolderOperations.ConvertNormalToEncodedManObjName(domain);
            return encodedDomain;
        }

        public static void ProcessIntRegistryKey(string managedObject, string subNode, string keyName, int defaultValue, ref int currentValue)
        {
            string providerProductCode = FileFolderOperations.GetProviderProductCode();
            ProcessIntRegistryKey(managedObject, subNode, providerProductCode, keyName, defaultValue, ref currentValue);
        }

        public static void ProcessIntRegistryKey(string managedObject, string subNode, string productCode, string keyName, int defaultValue, ref int currentValue)
        {
            // -1 means "not loaded yet"; any other current value is kept and the registry is not
            // read. Example: with -1 and a stored "30" the result is 30; with nothing stored the
            // result is defaultValue.
            if (currentValue == -1)
            {
                currentValue = GetIntRegistryKey(managedObject, subNode, productCode, keyName);
                if (currentValue == -1)
                    currentValue = defaultValue;
            }
        }

        public static int GetIntRegistryKey(string managedObject, string subNode, string productCode, string keyName)
        {
            int result = -1;
			string value = GetRegistryKey(managedObject, subNode, productCode, keyName);
			// A null, empty, non-numeric or out-of-range value and a stored "-1" all give -1, so
			// callers cannot tell these cases apart.
			if (!string.IsNullOrEmpty(value))
            {
                try
                {
					int intValue = Convert.ToInt32(value);
					result = intValue;
                }
				catch (Exception ex)
				{
					Trace.TraceWarning("Cannot convert {0} with value {1} to Int32 type. {2}", keyName, value, ex.ToString());
					result = -1;
				}
            }
            return result;
        }
    }
}
