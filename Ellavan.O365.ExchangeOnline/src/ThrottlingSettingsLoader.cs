/*
 * Reads and writes ThrottlingSettings for one managed object in a throttling child node of the
 * collectors configuration tree. The coefficient, initial timeout, increase step and last-change
 * timestamp live in that node. The delay cap and the decrease wait come from PowerShell connection
 * settings loaded once in the constructor from the short-term archive path. Load and Save each
 * fetch or create the node again, and Save stores the whole parent node through the config server.
 */
namespace Ellavan.O365.ExchangeOnline
{
    using System;
    using System.Globalization;

    using Ellavan.AuditCore;
    using Ellavan.AuditCoreHelpers;
    using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
    using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
    using Ellavan.O365.ExchangeOnline.ConfigurationServerHelpers;

    public class ThrottlingSettingsLoader
    {
        private IConfigServer configServer;
        private CollectorsNodeProvider nodeProvider;
        private readonly PowershellConnectionSettings powershellConnectionSettings;

        public ThrottlingSettingsLoader(IConfigServer configServer, Guid auditedSystemId, Guid managedObjectId)
        {
            this.configServer = configServer;
            this.nodeProvider = new CollectorsNodeProvider(configServer, auditedSystemId, managedObjectId);

            // In the code here, common settings are filled in through the accumulated updater only
            // to learn the short-term archive path that holds the PowerShell connection settings.
            var commonSettings = new CommonSettings();
            var commonSettingsUpdater = new CommonSettingsUpdater(configServer, auditedSystemId);
            var commonSettingsUpdaterAccumulated = new CommonSettingsUpdaterAccumulated(auditedSystemId, commonSettingsUpdater);
            commonSettingsUpdaterAccumulated.UpdateCommonSettings(commonSettings);
            var repositoryPathManager = new PowershellConnectionSettingsManager(commonSettings.AuditArchive.ShortTermArchivePath);
            // Loaded once here, so every Load reports the same MaxDelayTimeMs and
            // DecreaseCoeffTimeout for the life of this loader.
            repositoryPathManager.TryLoad(out this.powershellConnectionSettings);
        }

        public ThrottlingSettings Load()
        {
            var node = this.nodeProvider.Node.GetOrCreateChild(ExchangeOnlineConfigServerNames.ThrottlingSettingsNodeName);

            // Missing attributes fall back to a coefficient of 0, the configured default initial
            // timeout, a step of 5 and the default last-change timestamp.
            ThrottlingSettings settings = new ThrottlingSettings();
            ////defaults
            settings.BalanceCoefficient = Convert.ToDouble(node.GetAttributeString(ExchangeOnlineConfigServerNames.Coefficient, 0.ToString()), CultureInfo.InvariantCulture);
            settings.InitialTimeout = TimeSpan.FromMilliseconds(node.GetAttributeInt32(ExchangeOnlineConfigServerNames.InitialTimeout, (int)ExchangeOnlineConfigurationDefaultValues.InitialTimeout.TotalMilliseconds));
            settings.IncreaseStep = node.GetAttributeInt32(ExchangeOnlineConfigServerNames.IncreaseStep, 5);
            // The timestamp is kept as a UTC Windows file time, matching ToFileTimeUtc in Save.
            settings.LastBalanceModification = DateTime.FromFileTimeUtc(node.GetAttributeInt64(ExchangeOnlineConfigServerNames.LastDelayTimestamp, ExchangeOnlineConfigurationDefaultValues.LastDelayTimestamp));
            // These two values are not node attributes, so Save never writes them back.
            settings.MaxDelayTimeMs = this.powershellConnectionSettings.ThrottlingTimeoutMs;
            settings.DecreaseCoeffTimeout = this.powershellConnectionSettings.DecreaseCoeffTimeoutMs;

            return settings;
        }

        public void Save(ThrottlingSettings settings)
        {
            var node = this.nodeProvider.Node.GetOrCreateChild(ExchangeOnlineConfigServerNames.ThrottlingSettingsNodeName);

            // Written with the invariant culture so that 1.05 reads back in Load as 1.05 whatever
            // the machine culture.
            node.SetAttribute(ExchangeOnlineConfigServerNames.Coefficient, settings.BalanceCoefficient.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute(ExchangeOnlineConfigServerNames.InitialTimeout, (int)settings.InitialTimeout.TotalMilliseconds);
            node.SetAttribute(ExchangeOnlineConfigServerNames.IncreaseStep, settings.IncreaseStep);
            node.SetAttribute(ExchangeOnlineConfigServerNames.LastDelayTimestamp, settings.LastBalanceModification.ToFileTimeUtc());
            this.configServer.Store(this.nodeProvider.Node);
        }
    }
}
