/*
 * Holds one permission string for a template reference. The constructor presets it from the same
 * resource string that DefaultEndpointConfigBuilder uses, and deserialization overwrites it only
 * when the element is present.
 */
using System.Xml.Serialization;

namespace Ellavan.Common.NationalClouds
{
    public class TemplateRefPermission
    {
        private string exchangeOnlineStateInTimeMailRead;

        public TemplateRefPermission()
        {
            ExchangeOnlineStateInTimeMailRead = ResourceStrings.GetString(-1027377141);
        }

        [XmlElement(ElementName = "ExchangeOnlineStateInTimeMailRead")]
        public string ExchangeOnlineStateInTimeMailRead
        {
            get { return exchangeOnlineStateInTimeMailRead; }
            set { exchangeOnlineStateInTimeMailRead = value; }
        }
    }
}
