/*
 * Defines the XML shape of a national clouds configuration. The NationalClouds root holds a
 * References list of Reference items, and each item pairs a Guid identity with a
 * TemplateReference. ToString turns the list into one string of formatted identity and
 * endpoint-type pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Xml.Serialization;

namespace Ellavan.Common.NationalClouds
{
    public class NationalCloudTemplateReference
    {
        private Guid identity;
        private TemplateReference templateReference;

        [XmlElement(ElementName = "Identity")]
        public Guid Identity
        {
            get { return identity; }
            set { identity = value; }
        }
        [XmlElement(ElementName = "TemplateReference")]
        public TemplateReference TemplateReference
        {
            get { return templateReference; }
            set { templateReference = value; }
        }

        /// <summary>
        /// Pairs the given identity with a TemplateReference deserialized from a fixed Messages
        /// source, so every call loads and builds a new template object.
        /// </summary>
        public static NationalCloudTemplateReference Default (Guid Identity)
        {
            var result = new NationalCloudTemplateReference();
            result.Identity = Identity;
            result.TemplateReference = (XmlSerializeController<TemplateReference>.Load(Messages.GetMessageThree()));
            return result;
        }
    }
    [XmlRoot("NationalClouds", Namespace = null, IsNullable = false)]
    public class NationalCloudsConfiguration
	{
        private List<NationalCloudTemplateReference> templateReferences;

        [XmlArrayItem("Reference")]
        [XmlArray("References")]
        public List<NationalCloudTemplateReference> TemplateReferences
        {
            get { return templateReferences; }
            set { templateReferences = value; }
        }

        public override string ToString()
        {
            if (TemplateReferences == null)
            {
                return base.ToString();
            }
            // The null-conditional operators make null items or null templates format as empty
            // values instead of throwing. Only a null list falls back to the type name from
            // base.ToString.
            var nationalCloudTemplateReference = TemplateReferences.Select(x => string.Format(ResourceStrings.GetString(-1027376668), x?.Identity ,  x?.TemplateReference?.EndpointType ) );
            var TemplateReferencesString = string.Join(ResourceStrings.GetString(-1027376683), nationalCloudTemplateReference);
            return TemplateReferencesString;
        }
    }
}
