/*
 * Defines the XmlSerializer shape for one national cloud's endpoint addresses and domains. The
 * root element is NationalCloud with no namespace, and each string property maps to a child
 * element of the same name. NationalCloudRegistry fills instances by deserializing XML, and
 * DefaultEndpointConfigBuilder copies the seven string values into an ApiEndpointConfig.
 */
using System.Xml.Serialization;

namespace Ellavan.Common.NationalClouds
{
    [XmlRoot("NationalCloud", Namespace = null, IsNullable = false)]
    public class NationalCloudEndpoint
    {
        /// <summary>
        /// Each backing field stays null when its element is absent from the XML. That null then
        /// passes unchanged into any config built from this cloud.
        /// </summary>
        private string azureADAuthenticationEndpoint;
        private string azureADGraphEndpoint;
        private string microsoftGraphEndpoint;
        private string managementActivityAPIEndpoint;
        private string exchangeOnlinePowerShellEndpoint;
        private string sharepointDomain;
        private string serviceEndpointsDomain;
        private bool hasCustomTemplate;

        [XmlElement(ElementName = "AzureADAuthenticationEndpoint")]
        public string AzureADAuthenticationEndpoint
        {
            get { return azureADAuthenticationEndpoint; }
            set { azureADAuthenticationEndpoint = value; }
        }

        [XmlElement(ElementName = "AzureADGraphEndpoint")]
        public string AzureADGraphEndpoint
        {
            get { return azureADGraphEndpoint; }
            set { azureADGraphEndpoint = value; }
        }

        [XmlElement(ElementName = "MicrosoftGraphEndpoint")]
        public string MicrosoftGraphEndpoint
        {
            get { return microsoftGraphEndpoint; }
            set { microsoftGraphEndpoint = value; }
        }

        [XmlElement(ElementName = "ManagementActivityAPIEndpoint")]
        public string ManagementActivityAPIEndpoint
        {
            get { return managementActivityAPIEndpoint; }
            set { managementActivityAPIEndpoint = value; }
        }


        [XmlElement(ElementName = "ExchangeOnlinePowerShellEndpoint")]
        public string ExchangeOnlinePowerShellEndpoint
        {
            get { return exchangeOnlinePowerShellEndpoint; }
            set { exchangeOnlinePowerShellEndpoint = value; }
        }

        [XmlElement(ElementName = "SharepointDomain")]
        public string SharepointDomain
        {
            get { return sharepointDomain; }
            set { sharepointDomain = value; }
        }

        [XmlElement(ElementName = "ServiceEndpointsDomain")]
        public string ServiceEndpointsDomain
        {
            get { return serviceEndpointsDomain; }
            set { serviceEndpointsDomain = value; }
        }

        /// <summary>
        /// XmlIgnore keeps this flag out of the XML, so it is false after deserialization and is
        /// never written when serializing.
        /// </summary>
        [XmlIgnore]
        public bool HasCustomTemplate
        {
            get { return hasCustomTemplate; }
            set { hasCustomTemplate = value; }
        }
    }
}
