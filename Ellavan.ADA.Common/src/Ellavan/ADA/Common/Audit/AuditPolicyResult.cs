/*
 * Holds the outcome of checking one domain controller's policy template for three settings: audit
 * of directory service access, audit of account management, and the 'Manage auditing and security
 * log' user right. For each setting it keeps whether the setting is already met, display text for
 * the current value, a proposed new value, and whether the value was changed automatically.
 * AuditPolicyTuner fills the record in CheckAuditPolicySettings. AutoSetAuditPolicySettings then
 * reads it, edits the PolicyDataFile it holds and updates the same fields.
 */
namespace Ellavan.ADA.Common.Audit
{
	/// <summary>
	/// Results of checking account audit policy
	/// </summary>
	public class AuditPolicyResult
	{
		/// <summary>
		/// String fields start as string.Empty, so a string property that no step has assigned
		/// reads as an empty string rather than null.
		/// </summary>
		string AuditAccountManagementValueField = string.Empty;
		string AuditDirectoryServiceAccessNewValueField = string.Empty;
		string ManageAuditingAndSecurityLogNewValueField = string.Empty;
		string AuditDirectoryServiceAccessValueField = string.Empty;
		string AuditAccountManagementNewValueField = string.Empty;
		string ManageAuditingAndSecurityLogValueField = string.Empty;
		bool FlagExceptionField;
		string ErrorField = string.Empty;
		bool AD_Auditing_EnabledField;
		bool Account_Auditing_EnabledField;
		string DomainControllerField = string.Empty;
		string AccountNameField = string.Empty;
		bool ManageAuditingAndSecurityLogField;
		bool AuditDirectoryServiceAccessField;
		bool AuditAccountManagementField;
		public AuditPolicyResult()
		{

		}
		/// <summary>
		/// Assigned only by the list overload of CheckAuditPolicySettings, and only when the user
		/// name it is given is not empty.
		/// </summary>
		public string AccountName
		{
			get
			{
				return AccountNameField;
			}
			set
			{
				this.AccountNameField = value;
			}
		}
		PolicyDCTemplateFile PolicyDataFileField;
		/// <summary>
		/// AutoSetAuditPolicySettings edits and writes this same instance, so it must be the file
		/// the check was run against.
		/// </summary>
		public PolicyDCTemplateFile PolicyDataFile
		{
			get
			{
				return this.PolicyDataFileField;
			}
			set
			{
				this.PolicyDataFileField = value;
			}
		}
		/// <summary>
		/// Indicates that the 'Manage auditing and security log' policy has been set automatically
		/// </summary>
		bool IsSetManageAuditingAndSecurityLogField;
		public bool IsSetManageAuditingAndSecurityLog
		{
			get
			{
				return this.IsSetManageAuditingAndSecurityLogField;
			}
			set
			{
				this.IsSetManageAuditingAndSecurityLogField = value;
			}
		}
		/// <summary>
		/// Indicates that the 'Audit Directory Service Access' policy has been set automatically
		/// </summary>
		bool IsSetAuditDirectoryServiceAccessField;
		public bool IsSetAuditDirectoryServiceAccess
		{
			get
			{
				return this.IsSetAuditDirectoryServiceAccessField;
			}
			set
			{
				this.IsSetAuditDirectoryServiceAccessField = value;
			}
		}
		/// <summary>
		/// Indicates that the 'Audit account management' policy has been set automatically
		/// </summary>
		bool IsSetAuditAccountManagementField;
		public bool IsSetAuditAccountManagement
		{
			get
			{
				return this.IsSetAuditAccountManagementField;
			}
			set
			{
				this.IsSetAuditAccountManagementField = value;
			}
		}
		/// <summary>
		/// Comma-joined entries written by the automatic change, with domain SIDs turned into
		/// account names for display; stays empty when the right was already granted.
		/// </summary>
		public string ManageAuditingAndSecurityLogNewValue
		{
			get
			{
				return ManageAuditingAndSecurityLogNewValueField;
			}
			set
			{
				this.ManageAuditingAndSecurityLogNewValueField = value;
			}
		}
		/// <summary>
		/// Display form of the user right's current entries, or the 'not defined' text when the
		/// template has no value for it.
		/// </summary>
		public string ManageAuditingAndSecurityLogValue
		{
			get
			{
				return ManageAuditingAndSecurityLogValueField;
			}
			set
			{
				this.ManageAuditingAndSecurityLogValueField = value;
			}
		}
		/// <summary>
		/// Proposed display value. It is set to success when the policy is absent or audits
		/// nothing, and to success and failure when it audits failure only; it stays empty when
		/// success is already audited.
		/// </summary>
		public string AuditDirectoryServiceAccessNewValue
		{
			get
			{
				return AuditDirectoryServiceAccessNewValueField;
			}
			set
			{
				this.AuditDirectoryServiceAccessNewValueField = value;
			}
		}
		public string AuditAccountManagementNewValue
		{
			get
			{
				return AuditAccountManagementNewValueField;
			}
			set
			{
				this.AuditAccountManagementNewValueField = value;
			}
		}
		public string AuditDirectoryServiceAccessValue
		{
			get
			{
				return AuditDirectoryServiceAccessValueField;
			}
			set
			{
				this.AuditDirectoryServiceAccessValueField = value;
			}
		}
		public string AuditAccountManagementValue
		{
			get
			{
				return AuditAccountManagementValueField;
			}
			set
			{
				this.AuditAccountManagementValueField = value;
			}
		}
		/// <summary>
		/// Set on a template read failure or on any exception while checking or adjusting;
		/// AutoSetAuditPolicySettings does nothing for a result with this flag set.
		/// </summary>
		public bool FlagException
		{
			get
			{
				return this.FlagExceptionField;
			}
			set
			{
				this.FlagExceptionField = value;
			}
		}
		bool FindDCPolicyTemplateField;
		/// <summary>
		/// Set to true for every result built by CheckAuditPolicySettings, whatever the read
		/// outcome.
		/// </summary>
		public bool FindDCPolicyTemplate
		{
			get
			{
				return FindDCPolicyTemplateField;
			}
			set
			{
				this.FindDCPolicyTemplateField = value;
			}
		}
		string PathToPolicyTemplateField = string.Empty;
		public string PathToPolicyTemplate
		{
			get
			{
				return PathToPolicyTemplateField;
			}
			set
			{
				this.PathToPolicyTemplateField = value;
			}
		}
		/// <summary>
		/// True when the checked user, the user's SID or one of the user's group SIDs is listed in
		/// the user right.
		/// </summary>
		public bool ManageAuditingAndSecurityLog
		{
			get
			{
				return this.ManageAuditingAndSecurityLogField;
			}
			set
			{
				this.ManageAuditingAndSecurityLogField = value;
			}
		}
		/// <summary>
		/// True only when the template value audits success events, with or without failure.
		/// </summary>
		public bool AuditDirectoryServiceAccess
		{
			get
			{
				return AuditDirectoryServiceAccessField;
			}
			set
			{
				this.AuditDirectoryServiceAccessField = value;
			}
		}
		public bool AuditAccountManagement
		{
			get
			{
				return AuditAccountManagementField;
			}
			set
			{
				this.AuditAccountManagementField = value;
			}
		}
		/// <summary>
		/// Copied from the template file's DC_Name when the check starts.
		/// </summary>
		public string DomainController
		{
			get
			{
				return DomainControllerField;
			}
			set
			{
				this.DomainControllerField = value;
			}
		}
		public bool AD_Auditing_Enabled
		{
			get
			{
				return this.AD_Auditing_EnabledField;
			}
			set
			{
				this.AD_Auditing_EnabledField = value;
			}
		}
		public bool Account_Auditing_Enabled
		{
			get
			{
				return this.Account_Auditing_EnabledField;
			}
			set
			{
				this.Account_Auditing_EnabledField = value;
			}
		}
		/// <summary>
		/// Holds the template file's own error text on read or write failure, or a formatted
		/// resource message with the exception text.
		/// </summary>
		public string Error
		{
			get
			{
				return this.ErrorField;
			}
			set
			{
				this.ErrorField = value;
			}
		}
	}
}
