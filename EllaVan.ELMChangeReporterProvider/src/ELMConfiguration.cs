/*
 * Holds the ELM provider's XML-serialized settings, which are a real-time alerts flag, an agents
 * flag and a merging time, on top of the mail recipients handled by MailRecipientsProvider.
 * ELMConfigurator binds this type to ProviderConfigurator and returns the string from k.dm() as
 * its default configuration.
 */
using System;
using System.Xml.Serialization;
using ELMLib;
using EllaVan.ChangeReporterProviderInterfaces;

namespace EllaVan.ELMChangeReporterProvider
{
    /// <summary>
    /// Stored documents need this root element name, or XmlSerializer rejects them on
    /// deserialization.
    /// </summary>
    [XmlRootAttribute(ElementName = "ELMConfiguration", IsNullable = false)]
    public class ELMConfiguration : MailRecipientsProvider
    {
        [XmlElement(ElementName = "UseRealTimeAlerts")]
        public bool UseRealTimeAlerts
        {
            get
            {
                return useRealTimeAlerts;
            }
            set
            {
                useRealTimeAlerts = value;
            }
        }

        [XmlElement(ElementName = "UseAgents")]
        public bool UseAgents
        {
            get
            {
                return useAgents;
            }
            set
            {
                useAgents = value;
            }
        }

        /// <summary>
        /// XmlSerializer writes this as an XML dateTime string, and a missing element leaves the
        /// field at DateTime.MinValue.
        /// </summary>
        [XmlElement(ElementName = "MergingTime")]
        public DateTime MergingTime
        {
            get
            {
                return mergingTime;
            }
            set
            {
                mergingTime = value;
            }
        }

        /// <summary>
        /// If an element is absent from the XML, its backing field keeps its default of false or
        /// DateTime.MinValue.
        /// </summary>
        private bool useRealTimeAlerts;
        private bool useAgents;
        private DateTime mergingTime;
    }
    public class ELMConfigurator : ProviderConfigurator<ELMConfiguration>
    {
        public override string DefaultConfiguration
        {
            get
            {
                return k.dm();
            }
        }
    }
}
