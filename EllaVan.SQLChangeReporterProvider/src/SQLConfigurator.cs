/*
 * Holds the SQL provider's settings as an XML-serializable object whose root element is
 * SQLConfiguration, and binds the generic provider configurator to that type. Every member starts
 * with a usable default except DMLConfig, which starts empty.
 */
using System.Collections.Generic;
using EllaVan.ChangeReporterProviderInterfaces;
using System.Xml.Serialization;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.SQLChangeReporterProvider.Forms;
using SQLCRLib.ServerSessions.Version1;
using System.Xml;

namespace EllaVan.SQLChangeReporterProvider {
    [XmlRoot("SQLConfiguration", Namespace = null, IsNullable = false)]
    public class SQLConfiguration : MailRecipientsProvider
    {
        /// <summary>
        /// Starts null, unlike the other settings, so a new instance has no DMLConfig until one is
        /// assigned or read from XML.
        /// </summary>
        private DMLConfig _dMLConfig;
        /// <summary>
        /// Defaults to true, so XML that lacks an EnableProvider element leaves the provider
        /// enabled.
        /// </summary>
        private bool _enableProvider = true;
        private AdvancedConfig _advancedConfig = new AdvancedConfig();
        private List<MailAddress> _mailDMLAddresses = new List<MailAddress>();

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the object before it
        /// fills in the properties.
        /// </summary>
        public SQLConfiguration()
        { }

        [XmlElement(ElementName = "EnableProvider")]
        public bool EnableProvider
        {
            get
            {
                return _enableProvider;
            }
            set
            {
                _enableProvider = value;
            }
        }

        [XmlElement(ElementName = "DMLConfig")]
        public DMLConfig DMLConfig
        {
            get { return _dMLConfig; }
            set { _dMLConfig = value; }
        }

        [XmlElement(ElementName = "AdvancedConfig")]
        public AdvancedConfig AdvancedConfig
        {
            get { return _advancedConfig; }
            set { _advancedConfig = value; }
        }

        /// <summary>
        /// XmlElement on a list writes each address as a repeated MailDMLAddresses element, with no
        /// wrapping container element.
        /// </summary>
        [XmlElement(ElementName = "MailDMLAddresses")]
        public List<MailAddress> MailDMLAddresses
        {
            get
            {
                return _mailDMLAddresses;
            }
            set
            {
                _mailDMLAddresses = value;
            }
        }
    }

    public class SQLConfigurator : ProviderConfigurator<SQLConfiguration>
    {
        public override string DefaultConfiguration
        {
            // The default comes from a resource string rather than from an instance built in code.
            get { return Resources.SQLDefaultConfiguration; }
        }
    }
}
