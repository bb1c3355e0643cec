/*
 * XML-serialized settings for the provider. They extend the shared recipients settings with two
 * flags, each of which stays true when its element is missing from the XML.
 */
using EllaVan.ChangeReporterProviderInterfaces;
using System.Xml.Serialization;
namespace EllaVan.ExchangeChangeReporterProvider
{
	[XmlRoot("EXCRConfiguration", IsNullable=false)]
	public class EXCRConfiguration : MailRecipientsProvider
	{
		private bool useAgents = true;

		private bool scomIntegration = true;

		[XmlElement(ElementName="UseAgents")]
		public bool UseAgents
		{
			get
			{
				return this.useAgents;
			}
			set
			{
				this.useAgents = value;
			}
		}

		[XmlElement(ElementName="SCOMIntegrationECR")]
		public bool bSCOMIntegrationECR
		{
			get
			{
				return this.scomIntegration;
			}
			set
			{
				this.scomIntegration = value;
			}
		}
	}
}
