/*
 * Describes a template reference with an endpoint type and a Permissions child. Permissions starts
 * as a new TemplateRefPermission, so it stays non-null with its preset value unless the XML or a
 * caller replaces it.
 */
using System.Xml.Serialization;

namespace Ellavan.Common.NationalClouds
{
    [XmlRoot("TemplateReference", Namespace = null, IsNullable = false)]
    public class TemplateReference
    {
        private string endpointType;
        private TemplateRefPermission permissions = new TemplateRefPermission();

        [XmlElement(ElementName = "EndpointType")]
        public string EndpointType
        {
            get { return endpointType; }
            set { endpointType = value; }
        }

        [XmlElement(ElementName = "Permissions")]
        public TemplateRefPermission Permissions
        {
            get { return permissions; }
            set { permissions = value; }
        }
    }
}
