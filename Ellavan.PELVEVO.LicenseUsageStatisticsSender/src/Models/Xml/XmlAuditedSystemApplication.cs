/*
 * Holds one application identifier, which XmlSerializer writes as the bare text of an Application
 * item under ActiveApplications.
 */
using System.Xml.Serialization;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Models.Xml
{
    public sealed class XmlAuditedSystemApplication
    {
        private string identifier = string.Empty;

        public XmlAuditedSystemApplication()
        {
        }

        /// <summary>
        /// XmlText makes the value the element's own content rather than a child element, so the
        /// empty default gives an empty Application element.
        /// </summary>
        [XmlText]
        public string Identifier
        {
            get
            {
                return this.identifier;
            }
            set
            {
                identifier = value;
            }
        }
    }
}
