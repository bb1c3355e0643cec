using ADCRLib;
using EllaVan.ChangeReporterProviderInterfaces;
using ProviderConfigFileLib;

namespace EllaVan.ExchangeChangeReporterProvider
{
    public class ECRTaskInfoMapper : TaskInfoMapper
    {
        public override void ParseConsoleXML(CTaskInfo ti, bool settingsFileExists, IChangeReporterProviderClientProxy clientProxy)
        {
            // The base parse runs first. The Exchange admin addresses, collection flag and SCOM
            // flag are then set from the provider configuration.
            base.ParseConsoleXML(ti, settingsFileExists, clientProxy);
            EXCRConfigurator configurator = new EXCRConfigurator();
            configurator.Load(clientProxy.ProviderConfiguration);
            ti.lstExchangeAdminAddrs = base.GetAdmins(configurator.Configuration.MailAddresses);
            ti.bCollectExchange = configurator.Configuration.EnableProvider;
            ti.bSCOMIntegrationECR = configurator.Configuration.bSCOMIntegrationECR;
        }
    }
}
