/*
 * Records one trial license as three string elements, written as a TrialLicenseInformation item
 * under TrialLicenses. Each string starts empty, so every element is written even if never set;
 * assigning null drops that element.
 */
using System.Xml.Serialization;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Models.Xml
{
	public sealed class XmlTrialLicenseInformation
	{
		private string auditedSystemIdentifier = string.Empty;

		private string licenseName = string.Empty;

		private string licenseExpirationDate = string.Empty;

		public XmlTrialLicenseInformation()
		{
		}

		[XmlElement(ElementName = "AuditedSystemIdentifier")]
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
	}
}
