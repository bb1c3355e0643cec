/*
 * Holds the Ellavan Auditor connection and monitoring plan configuration as XML-serializable
 * settings.
 */
using System.Xml.Serialization;

namespace Ellavan.DataClassification
{
    public class EllavanAuditorSettings
    {
        /// <summary>
        /// Both sections are created here, so neither is null right after construction.
        /// </summary>
        public EllavanAuditorSettings()
        {
            Connection = new Connection();
            MonitoringPlanConfiguration = new MonitoringPlanConfiguration();
        }

        [XmlElement(ElementName = "Connection")]
        public Connection Connection { get; set; }

        public MonitoringPlanConfiguration MonitoringPlanConfiguration { get; set; }
    }
}
