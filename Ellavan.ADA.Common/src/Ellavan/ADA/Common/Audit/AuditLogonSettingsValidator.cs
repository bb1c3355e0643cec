/*
 * Flags a logon-events conflict when a cleanly read setting is NoAuditing or Failure, tracing the
 * DC and policy name; data with an error, an exception flag, or any other setting gives None.
 */
using System.Diagnostics;

namespace Ellavan.ADA.Common.Audit
{
	public class AuditLogonSettingsValidator
	{
		public static ConflictCategories ValidateSettings(AuditLogonEventsData data)
		{
			ConflictCategories result = ConflictCategories.None;
			if (!data.FlagException)
			{
				if (string.IsNullOrEmpty(data.Error))
				{
					if (data.AuditLogonEventsSetting == PolicySettingValues.NoAuditing || data.AuditLogonEventsSetting == PolicySettingValues.Failure)
					{
						result = ConflictCategories.AuditLogonEvents;
						Trace.TraceError(string.Format(ResourceStrings.GetString(-1403044585), data.PolicyDataFile.DC_Name, data.PolicyDataFile.Policy_Display_Name));
					}
				}
			}
			return result;
		}
	}
}
