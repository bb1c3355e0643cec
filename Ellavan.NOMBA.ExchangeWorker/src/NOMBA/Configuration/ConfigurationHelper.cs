/*
 * Builds NombaSettings from the config server in three layers: common settings for the Exchange
 * audited system, then audit-system settings, then scope settings for the given scope.
 * GetShortTermStoragePath reads only the common layer to get the short-term archive path.
 */
using System;
using AuditCore = Ellavan.AuditCore;
using AuditCoreHelpers = Ellavan.AuditCoreHelpers;
using Ellavan.Platform.LogActivity;


namespace NOMBA.Configuration
{
    internal static class ConfigurationHelper
    {
        ///<summary>
        ///Reads configuration for certain auditSystem and scope
        ///</summary>
        public static NombaSettings ReadNombaConfiguration(Guid auditSystem, Guid scope)
        {
            // One config server instance is shared by every updater, so all three layers read from
            // the same source.
            AuditCore.IConfigServer configServer = AuditCore.ConfigServerFactory.GetInstance();
            NombaSettings result = ReadTCommonConfiguration(configServer);

            var auditSystemTSettingsUpdater =
                new NombaAuditSystemSettingsUpdater(auditSystem, configServer);

            // The layers are filled in order, each updater writing into its own part of result.
            auditSystemTSettingsUpdater.UpdateSettings(result.AuditSystemSettings);

            var scopeSettingsUpdater = new AuditCoreHelpers.ConfigServerHelpers.ScopeCommonSettingsUpdater(configServer, auditSystem, scope);
            scopeSettingsUpdater.UpdateSettings(result.ScopeSettings);

            return result;
        }

        private static NombaSettings ReadTCommonConfiguration(AuditCore.IConfigServer configServer)
        {
            NombaSettings result = new NombaSettings();
              

            Guid systemSettingsGuid = NombaAuditSystemSettings.ExchangeAuditedSystemGuid;
            var commonSettingsUpdater = new AuditCoreHelpers.ConfigServerHelpers.CommonSettingsUpdater(configServer, systemSettingsGuid);

            // The common updater is wrapped in an accumulated updater keyed by a second Guid built
            // from a Logger2 constant; the Guid constructor throws FormatException if that string
            // is not a valid Guid.
            var accumulatedUpdater = new AuditCoreHelpers.ConfigServerHelpers.CommonSettingsUpdaterAccumulated
                                            (new Guid(Logger2._VULVA_RIPE), commonSettingsUpdater);
            
            accumulatedUpdater.UpdateCommonSettings(result.CommonSettings);

            return result;
        }

        public static string GetShortTermStoragePath()
        {
            // Each call builds a new NombaSettings and queries the config server again; nothing is
            // cached between calls.
            return ReadTCommonConfiguration(AuditCore.ConfigServerFactory.GetInstance()).CommonSettings.AuditArchive.ShortTermArchivePath;
        }
    }
}
