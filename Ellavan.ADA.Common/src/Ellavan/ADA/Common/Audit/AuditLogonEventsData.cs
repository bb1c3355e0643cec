/*
 * Carries the logon-events audit state of one domain controller between the tuner, the step and
 * the validator: the tuner fills it from a policy template file, and later adjustment and
 * validation read it back.
 */
namespace Ellavan.ADA.Common.Audit
{
	public class AuditLogonEventsData
	{
		private string domainControllerName;

		private PolicySettingValues auditLogonEventsSetting;

		/// <summary>
		/// Set equal to the parsed setting when the file is read; adjustment changes only the
		/// current setting and picks its new value from this one.
		/// </summary>
		private PolicySettingValues auditLogonEventsSettingOriginalValue;

		private PolicyDCTemplateFile policyDataFile;

		private string error;

		private bool flagException;

		public string DomainControllerName
		{
			get
			{
				return domainControllerName;
			}
			set
			{
				domainControllerName = value;
			}
		}

		public PolicySettingValues AuditLogonEventsSetting
		{
			get
			{
				return auditLogonEventsSetting;
			}
			set
			{
				auditLogonEventsSetting = value;
			}
		}

		public PolicySettingValues AuditLogonEventsSettingOriginalValue
		{
			get
			{
				return auditLogonEventsSettingOriginalValue;
			}
			set
			{
				auditLogonEventsSettingOriginalValue = value;
			}
		}

		public PolicyDCTemplateFile PolicyDataFile
		{
			get
			{
				return policyDataFile;
			}
			set
			{
				policyDataFile = value;
			}
		}

		public string Error
		{
			get
			{
				return error;
			}
			set
			{
				error = value;
			}
		}

		public bool FlagException
		{
			get
			{
				return flagException;
			}
			set
			{
				flagException = value;
			}
		}
	}
}
