/*
 * Describes the root document that XmlSerializer produces for license usage reporting. It holds a
 * version, two instance identifiers and three wrapped lists: active applications, licenses and
 * trial licenses. Each property only stores what it is given, with no checks. Element names come
 * from the attributes, not the property names, so renaming a property leaves the XML unchanged
 * while editing an attribute string changes the document. The arrays start empty, so a freshly
 * built object writes empty wrapper elements rather than leaving them out.
 */
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.Models;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.Models.Xml;
using System.Xml.Serialization;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Models.Xml
{
    /// <summary>
    /// The root element's name differs from the class name, and this string is what ends up in the
    /// document.
    /// </summary>
    [XmlRoot("MSPLicenseUsageConfiguration", Namespace = null, IsNullable = false)]
    public sealed class XmlLicenseUsageConfiguration
    {
        /// <summary>
        /// Unlike the other fields this one starts as null. XmlSerializer leaves out a null string
        /// element, so CustomInstanceIdentificator appears only after a value is assigned.
        /// </summary>
        private string customInstanceIdentifier;
        private string version = string.Empty;
        private string instanceIdentifier = string.Empty;
        private XmlAuditedSystemApplication[] activeApplications = System.Array.Empty<XmlAuditedSystemApplication>();
        private XmlLicenseUsageInformation[] licensesUsageInformation = System.Array.Empty<XmlLicenseUsageInformation>();
        private XmlTrialLicenseInformation[] trialLicensesUsageInformation = System.Array.Empty<XmlTrialLicenseInformation>();

        public XmlLicenseUsageConfiguration()
        {
        }

        [XmlElement(ElementName = "Version")]
        public string Version
        {
            get
            {
                return this.version;
            }
            set
            {
                this.version = value;
            }
        }

        /// <summary>
        /// The element name here is the serialized format; InstanceIdentifier is only the name used
        /// in code.
        /// </summary>
        [XmlElement(ElementName = "EllavanAuditorInstanceIdentificator")]
        public string InstanceIdentifier
        {
            get
            {
                return this.instanceIdentifier;
            }
            set
            {
                this.instanceIdentifier = value;
            }
        }

        [XmlElement(ElementName = "CustomInstanceIdentificator")]
        public string CustomInstanceIdentifier
        {
            get
            {
                return this.customInstanceIdentifier;
            }
            set
            {
                this.customInstanceIdentifier = value;
            }
        }

        /// <summary>
        /// XmlArray names the wrapper element and XmlArrayItem names each child. Assigning null
        /// drops the wrapper entirely, while an empty array writes the wrapper with no children.
        /// </summary>
        [XmlArray("ActiveApplications")]
        [XmlArrayItem("Application")]
        public XmlAuditedSystemApplication[] ActiveApplications
        {
            get
            {
                return this.activeApplications;
            }
            set
            {
                this.activeApplications = value;
            }
        }

        [XmlArray("Licenses")]
        [XmlArrayItem("LicenseUsageInformation")]
        public XmlLicenseUsageInformation[] LicensesUsageInformation
        {
            get
            {
                return this.licensesUsageInformation;
            }
            set
            {
                this.licensesUsageInformation = value;
            }
        }

        [XmlArray("TrialLicenses")]
        [XmlArrayItem("TrialLicenseInformation")]
        public XmlTrialLicenseInformation[] TrialLicensesUsageInformation
        {
            get
            {
                return this.trialLicensesUsageInformation;
            }
            set
            {
                this.trialLicensesUsageInformation = value;
            }
        }
    }
}
