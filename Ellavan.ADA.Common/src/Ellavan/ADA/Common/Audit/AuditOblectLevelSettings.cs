/*
 * Holds three pairs of flags, one pair each for domain, configuration and schema settings, plus a
 * schema display flag and an error text, all exposed as plain read-write properties. Copy
 * overwrites this instance's fields from another, so holders of this object see the new values
 * without swapping references.
 */
namespace Ellavan.ADA.Common.Audit
{
	public class AuditOblectLevelSettings
	{
		private bool isRightDomainSettings;

		private bool isRightConfigurationSettings;

		private bool isRightSchemaSettings;

		private bool isSetRightDomainSettings;

		private bool isSetRightConfigurationSettings;

		private bool isSetRightSchemaSettings;

		private bool isShowSchemaInfo;

		/// <summary>
		/// Starts empty rather than null, so Error can be tested by length or equality before
		/// anything sets it.
		/// </summary>
		private string error = string.Empty;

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

		public bool IsShowSchemaInfo
		{
			get
			{
				return isShowSchemaInfo;
			}
			set
			{
				isShowSchemaInfo = value;
			}
		}

		public bool IsSetRightSchemaSettings
		{
			get
			{
				return isSetRightSchemaSettings;
			}
			set
			{
				isSetRightSchemaSettings = value;
			}
		}

		public bool IsSetRightConfigurationSettings
		{
			get
			{
				return isSetRightConfigurationSettings;
			}
			set
			{
				isSetRightConfigurationSettings = value;
			}
		}

		public bool IsSetRightDomainSettings
		{
			get
			{
				return isSetRightDomainSettings;
			}
			set
			{
				isSetRightDomainSettings = value;
			}
		}

		public bool IsRightSchemaSettings
		{
			get
			{
				return isRightSchemaSettings;
			}
			set
			{
				isRightSchemaSettings = value;
			}
		}

		public bool IsRightConfigurationSettings
		{
			get
			{
				return isRightConfigurationSettings;
			}
			set
			{
				isRightConfigurationSettings = value;
			}
		}

		public bool IsRightDomainSettings
		{
			get
			{
				return isRightDomainSettings;
			}
			set
			{
				isRightDomainSettings = value;
			}
		}

		public AuditOblectLevelSettings()
		{
		}

		public void Copy(AuditOblectLevelSettings aols)
		{
			// All eight fields are copied, so a field added to the class must be added here too or
			// it will keep its old value; a null argument throws NullReferenceException.
			error = aols.Error;
			isRightConfigurationSettings = aols.IsRightConfigurationSettings;
			isRightDomainSettings = aols.IsRightDomainSettings;
			isRightSchemaSettings = aols.IsRightSchemaSettings;
			isSetRightConfigurationSettings = aols.IsSetRightConfigurationSettings;
			isSetRightDomainSettings = aols.IsSetRightDomainSettings;
			isSetRightSchemaSettings = aols.IsSetRightSchemaSettings;
			isShowSchemaInfo = aols.IsShowSchemaInfo;
		}
	}
}
