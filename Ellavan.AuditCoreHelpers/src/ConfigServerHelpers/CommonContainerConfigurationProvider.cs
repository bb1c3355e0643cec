/*
 * Assembles the full configuration of one container for one audited system from the process's
 * configuration server. GetConfiguration fills, in order, the common settings through the
 * accumulating updater, the audit system settings, the reporting settings, and one scope settings
 * object per scope item found. The static overloads load either all containers or only those of
 * one audited system through a helper.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class CommonContainerConfigurationProvider
    {
        private readonly Guid containerGuid;
        private readonly Guid auditedSystemId;

        public CommonContainerConfigurationProvider(Guid containerGuid, Guid auditedSystemId)
        {
            this.containerGuid = containerGuid;
            this.auditedSystemId = auditedSystemId;
        }

        /// <summary>
        /// Gets the container configuration.
        /// </summary>
        /// <returns>A list of common container configurations.</returns>
        public static IEnumerable<CommonContainerConfiguration> GetContainerConfiguration()
        {
            return CommonContainerConfigurationHelper.LoadContainers();
        }

        /// <summary>
        /// Gets the container configuration.
        /// </summary>
        /// <returns>A list of common container configurations.</returns>
        /// <param name="auditedSystem">The specific audited system to filter containers by.</param>
        public static IEnumerable<CommonContainerConfiguration> GetContainerConfiguration(Guid auditedSystem)
        {
            return CommonContainerConfigurationHelper.LoadContainers(auditedSystem);
        }

        public CommonContainerConfiguration GetConfiguration()
        {
            // One configuration server instance is fetched per call and passed to every updater
            // and scope lookup below.
            var configServer = ConfigServerFactory.GetInstance();
            var containerConfiguration = new CommonContainerConfiguration(containerGuid, auditedSystemId);

            var commonSettingsUpdater = new CommonSettingsUpdater(configServer, auditedSystemId);
            // The accumulating updater runs this config-server updater first and then a
            // registry-based updater for the audited system, so values the registry updater sets
            // overwrite earlier ones.
            var commonSettingsAccumulatedUpdater = new CommonSettingsUpdaterAccumulated(
                auditedSystemId,
                commonSettingsUpdater);
            commonSettingsAccumulatedUpdater.UpdateCommonSettings(containerConfiguration.CommonSettings);

            var testSettings = new AuditSystemCommonSettingsUpdater(
                configServer,
                auditedSystemId,
                containerGuid);
            // The container identifier makes the audit system settings come from this container's
            // nodes, combined with the system's own.
            testSettings.UpdateAuditSystemCommonSettings(containerConfiguration.AuditSystemSettings);

            var commonReportingSettingsUpdater = new ReportingSettingsUpdater(
                configServer,
                containerGuid);
            commonReportingSettingsUpdater.UpdateSettings(containerConfiguration.ReportingSettings);

            var scopeItems = ScopeItemsHelper.FindScopeItems(configServer, containerGuid, auditedSystemId);

            // With no scope items, this loop adds nothing to the list.
            foreach (var scopeItem in scopeItems)
            {
                // A fresh settings object per scope item keeps entries from sharing state.
                var scopeConfiguration = new ScopeCommonSettings();

                var scopeCommonSettingsUpdater = new ScopeCommonSettingsUpdater(
                    configServer,
                    containerGuid,
                    scopeItem);
                scopeCommonSettingsUpdater.UpdateSettings(scopeConfiguration);

                containerConfiguration.ScopeCommonSettings.Add(scopeConfiguration);
            }
            return containerConfiguration;
        }
    }
}
