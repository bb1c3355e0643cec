/*
 * Builds a readable report of the SQL command timeout settings for diagnostic tracing. It first
 * reads both timeout setting names at the product root, using an empty managed object and
 * FileFolderOperations.ProductCode. It then reads them under the encoded managed-object name for
 * the domain, with the provider product code. A missing value prints as the "not set" text. Any
 * exception stops the report at that point and adds the error text, and the partial report is
 * still returned.
 */
using System;
using System.Text;
using Ellavan.ADA.Common.Registry;
using System.Diagnostics;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.Common.Services;
using Ellavan.ADA.Common.Resources;

namespace Ellavan.ADA.Common.Registry
{
	public class RegistrySettingsManager
	{
        #region Debug trace routines

        public static string TraceSQLTimeouts(string domainName)
        {
            StringBuilder sb = new StringBuilder();
			string value;
            try
            {
				sb.Append(Environment.NewLine + SqlHelper.DatabaseConnectionDescription + Environment.NewLine);
				// With an empty managedObject, Path.Combine yields just the product code, so these
				// two reads hit the product root rather than a domain node.
				string oldCommandTimeoutRootValue = RegistryMethods.GetRegistryKey(string.Empty, SqlHelper.DatabaseConnectionDescription, FileFolderOperations.ProductCode, SqlHelper.CommandTimeoutSettingName1);
				sb.Append(string.Format(UntranslatableRes.REG_COMMAND_OLD, FixNull(oldCommandTimeoutRootValue)));
				string newCommandTimeoutRootValue = RegistryMethods.GetRegistryKey(string.Empty, SqlHelper.DatabaseConnectionDescription, FileFolderOperations.ProductCode, SqlHelper.CommandTimeoutSettingName2);
				sb.Append(string.Format(UntranslatableRes.REG_COMMAND_NEW, FixNull(newCommandTimeoutRootValue)));
                sb.Append(Environment.NewLine);

                string domainKey = RegistryMethods.GetEncodedManagedObjectName(domainName);
                sb.Append(string.Format(UntranslatableRes.REG_TITLE_DOMAIN, domainKey));
				// This overload gets its product code from GetProviderProductCode, not from
				// FileFolderOperations.ProductCode as the root reads above do.
				value = RegistryMethods.GetRegistryKey(domainKey, SqlHelper.DatabaseConnectionDescription, SqlHelper.CommandTimeoutSettingName1);
				sb.Append(string.Format(UntranslatableRes.REG_COMMAND_OLD, FixNull(value)));
				value = RegistryMethods.GetRegistryKey(domainKey, SqlHelper.DatabaseConnectionDescription, SqlHelper.CommandTimeoutSettingName2);
				sb.Append(string.Format(UntranslatableRes.REG_COMMAND_NEW, FixNull(value)));
            }
            catch (Exception ex)
            {
				sb.Append(string.Format(UntranslatableRes.REG_ERROR, ex.ToString()));
            }
            return sb.ToString();
        }

		private static string FixNull(string s)
		{
			// Turns null into the "not set" text so string.Format always gets something visible.
			return (s == null) ? UntranslatableRes.REG_VALUE_NOT_SET : s.ToString();
		}

        #endregion // Debug trace routines
	}
}
