// The provider's configuration (ADCRConfiguration, kept by the console as XML for each managed object),
// its configurator and its task settings mapper, missing from the tree and written from their callers
// (ChangeReporterProvider, ADCRUserControl, ProviderWizardPage, ScheduleTaskAdapter,
// ScheduleTaskCommandLineCreator), as the other providers have them (093 GPCRConfigurator).
using System.Xml.Serialization;
using ADCRLib;
using EllaVan.ChangeReporterProviderInterfaces;
using ProviderConfigFileLib;

namespace EllaVan.ADChangeReporterProvider
{
    [XmlRoot("ADCRConfiguration", Namespace = null, IsNullable = false)]
    public class ADCRConfiguration : MailRecipientsProvider
    {
        public bool UseAgents { get; set; }

        /// <summary>The daily report's time, in minutes after midnight.</summary>
        public double ReportingTime { get; set; }

        public bool bCollectConfiguration { get; set; }

        public bool bCollectSchema { get; set; }

        public bool bSCOMIntegrationADCR { get; set; }
    }

    public class ADCRConfigurator : ProviderConfigurator<ADCRConfiguration>
    {
        /// <summary>The change reporter's data file, appended to the repository's folder in the engine's -SavePath.</summary>
        public static readonly string ARG_CHANGEREPORTER_DATA_FILE_NAME = "ADCR.xml";

        public override string DefaultConfiguration
        {
            get { return Resource.settingsFileDefault; }
        }
    }

    /// <summary>Maps the provider's configuration into the engine's settings file (ADCRLib.CTaskInfo).</summary>
    public class ADCRTaskInfoMapper : TaskInfoMapper
    {
        public override void ParseConsoleXML(CTaskInfo ti, bool settingsFileExists, IChangeReporterProviderClientProxy clientProxy)
        {
            base.ParseConsoleXML(ti, settingsFileExists, clientProxy);
            ADCRConfigurator configurator = new ADCRConfigurator();
            configurator.Load(clientProxy.ProviderConfiguration);
            ti.lstAdminAddrs = GetAdmins(configurator.Configuration.MailAddresses);
            ti.bUseAgents = configurator.Configuration.UseAgents;
            ti.bCollectSchema = configurator.Configuration.bCollectSchema;
        }
    }
}
