/*
 * Seeds a managed object's registry with the auto-audit defaults, writing each value only when the
 * key reads back as null. The values are the same ManagementObjectKeys constants that class passes
 * as fallbacks when reading these keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.ADA.Common.Registry
{
	/// <summary>
	/// This class is used to create registry keys.
	/// </summary>
	public class RegistryKeysCreator
	{
		/// <summary>
		/// Creates the managed object keys.
		/// </summary>
		/// <param name="managedObjectName">Name of the managed object.</param>
		/// <param name="productCode">The product code.</param>
		public static void CreateManagedObjectKeys(string managedObjectName, string productCode)
		{
			try
			{
				Dictionary<string, string> defaults = new Dictionary<string, string>();

				int autoAuditProcessRootDomain = ManagementObjectKeys.AutoAuditProcessRootDomainDefaultValue;
				defaults.Add(Keys.AutoAuditProcessRootDomain, autoAuditProcessRootDomain.ToString());

				int autoAuditSupressAdjustmentWarnings = ManagementObjectKeys.AutoAuditSupressAdjustmentWarningsDefaultValue;
				defaults.Add(Keys.AutoAuditSupressAdjustmentWarnings, autoAuditSupressAdjustmentWarnings.ToString());

				int autoAuditSupressConflictWarnings = ManagementObjectKeys.AutoAuditSupressConflictWarningsDefaultValue;
				defaults.Add(Keys.AutoAuditSupressConflictWarnings, autoAuditSupressConflictWarnings.ToString());

				int autoAuditThreadTimeout = ManagementObjectKeys.AutoAuditThreadTimeoutDefaultValue;
				defaults.Add(Keys.AutoAuditThreadTimeout, autoAuditThreadTimeout.ToString());

				foreach (KeyValuePair<string, string> kvp in defaults)
				{
					// Only a null read triggers the write, so a value that is already stored, even
					// a zero, is kept.
					if (RegistryMethods.GetRegistryKey(managedObjectName, string.Empty, productCode, kvp.Key) == null)
					{
						RegistryMethods.SetRegistryKey(managedObjectName, string.Empty, productCode, kvp.Key, kvp.Value);
					}
				}
			}
			catch (Exception ex)
			{
				// A failure partway leaves any keys written before it in place. The error is
				// traced and not rethrown, so callers cannot tell that creation failed.
				Trace.TraceError("ManagedObject registry keys creation error {0}", ex.ToString());
			}
		}

	}
}
