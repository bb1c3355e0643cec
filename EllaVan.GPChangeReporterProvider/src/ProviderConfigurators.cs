using System.Xml.Serialization;
using ADCRLib;

using EllaVanLib;
// (using EllaVanLib.DiagnosticWriter: nothing here uses it, and no such namespace is in the tree)

using System.Xml.XPath;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVanLib.TaskScheduler;

using EllaVan.SnapInLib;
using ProviderConfigFileLib;

namespace EllaVan.GPChangeReporterProvider
{
    /// <summary>
    /// Configuration settings of the provider
    /// </summary>
    [XmlRoot("GPCRConfiguration", Namespace = null, IsNullable = false)]
    public class GPCRConfiguration : MailRecipientsProvider
    {
        public GPCRConfiguration()
        {
        }

        /// <summary>
        /// XmlSerializer leaves a field at its initializer when the element is absent, so old files
        /// without these elements load with SCOM integration and agents on.
        /// </summary>
        private bool _SCOMIntegrationGPCR = true;

        /// <summary>
        /// The UseAgents element
        /// </summary>
        [XmlElement(ElementName = "UseAgents")]
        public bool UseAgents
        {
            get { return _UseAgents; }
            set { _UseAgents = value; }
        }
        private bool _UseAgents = true;

        /// <summary>
        /// The SCOM integration element
        /// </summary>
        [XmlElement(ElementName = "SCOMIntegrationGPCR")]
        public bool bSCOMIntegrationGPCR
        {
            get { return _SCOMIntegrationGPCR; }
            set { _SCOMIntegrationGPCR = value; }
        }
    }


    public class GPCRConfigurator : ProviderConfigurator<GPCRConfiguration>
    {
        public override string DefaultConfiguration
        {
            get
            {
                return ProviderResource.settingsFileDefault;
            }
        }
    }

    /// <summary>
    /// Map Configurator settings to ADCRLib.CTaskInfo object
    /// </summary>
    public class GPCRTaskInfoMapper : TaskInfoMapper
    {
        /// <summary>
        /// Parse the configuration settings
        /// </summary>
        /// <param name="ti">Mapping destination</param>
        /// <param name="settingsFileExists">Whether a settings file exists</param>
        /// <param name="clientProxy">Client Proxy</param>
        public override void ParseConsoleXML(CTaskInfo ti, bool settingsFileExists, IChangeReporterProviderClientProxy clientProxy)
        {
            // The base mapping runs first, so the GP-specific values below take precedence over
            // anything it set in the same fields.
            base.ParseConsoleXML(ti, settingsFileExists, clientProxy);

            GPCRConfigurator configurator = new GPCRConfigurator();

            configurator.Load(clientProxy.ProviderConfiguration);

            ti.lstPolicyAdminAddrs = this.GetAdmins(configurator.Configuration.MailAddresses);
            ti.bUseAgents = configurator.Configuration.UseAgents;
            // GP collection follows EnableProvider, which Update clears when managed objects are
            // deleted.
            ti.bCollectGP = configurator.Configuration.EnableProvider;

            // SCOM integration
            ti.bSCOMIntegrationGPCR = configurator.Configuration.bSCOMIntegrationGPCR;
        }
    }
}
