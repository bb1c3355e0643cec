/*
 * Carries one license's usage figures as a flat XML record, written as a LicenseUsageInformation
 * item in the configuration's Licenses list. The dates are kept as strings and written exactly as
 * assigned, so any formatting has to happen before assignment. The three counts are plain ints
 * with no range checks. A used count above the license count, or a negative value, passes through
 * unchanged.
 */
using System.Xml.Serialization;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Models.Xml
{
	public sealed class XmlLicenseUsageInformation
	{
		private string auditedSystemIdentifier = string.Empty;

		private string licenseType = string.Empty;

		private string licenseName = string.Empty;

		private string licenseExpirationDate = string.Empty;

		private string maintenanceExpirationDate = string.Empty;

		/// <summary>
		/// As value types, the counts are always written, as 0 when never set. String elements, by
		/// contrast, are left out when set to null.
		/// </summary>
		private int licenseCount;

		private int usedLicenses;

		private int serviceAccountCount;

		private string issuedAt = string.Empty;

		public XmlLicenseUsageInformation()
		{
		}

		/// <summary>
		/// The element name here is AuditedSystemIdentificator, while the trial record uses
		/// AuditedSystemIdentifier; each class writes its own spelling.
		/// </summary>
		[XmlElement(ElementName = "AuditedSystemIdentificator")]
		public string AuditedSystemIdentifier
		{
			get
			{
				return this.auditedSystemIdentifier;
			}
			set
			{
				this.auditedSystemIdentifier = value;
			}
		}

		[XmlElement(ElementName = "LicenseType")]
		public string LicenseType
		{
			get
			{
				return this.licenseType;
			}
			set
			{
				this.licenseType = value;
			}
		}

		[XmlElement(ElementName = "LicenseName")]
		public string LicenseName
		{
			get
			{
				return this.licenseName;
			}
			set
			{
				this.licenseName = value;
			}
		}

		[XmlElement(ElementName = "LicenseExpirationDate")]
		public string LicenseExpirationDate
		{
			get
			{
				return this.licenseExpirationDate;
			}
			set
			{
				this.licenseExpirationDate = value;
			}
		}

		[XmlElement(ElementName = "MaintenanceExpirationDate")]
		public string MaintenanceExpirationDate
		{
			get
			{
				return this.maintenanceExpirationDate;
			}
			set
			{
				this.maintenanceExpirationDate = value;
			}
		}

		[XmlElement(ElementName = "LicenseCount")]
		public int LicenseCount
		{
			get
			{
				return this.licenseCount;
			}
			set
			{
				this.licenseCount = value;
			}
		}

		[XmlElement(ElementName = "UsedLicenses")]
		public int UsedLicenses
		{
			get
			{
				return this.usedLicenses;
			}
			set
			{
				this.usedLicenses = value;
			}
		}

		[XmlElement(ElementName = "ServiceAccountCount")]
		public int ServiceAccountCount
		{
			get
			{
				return this.serviceAccountCount;
			}
			set
			{
				this.serviceAccountCount = value;
			}
		}

		/// <summary>
		/// This is held as a string like the other dates, so it is written verbatim without being
		/// parsed.
		/// </summary>
		[XmlElement(ElementName = "IssuedAt")]
		public string IssuedAt
		{
			get
			{
				return this.issuedAt;
			}
			set
			{
				this.issuedAt = value;
			}
		}
	}
}
