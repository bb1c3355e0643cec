/*
 * Refreshes the component status of one Exchange Online container. It reads the container
 * configuration, finds the status directory under the audit archive's short-term path, and gives a
 * reader over that directory's scope status files to an updater created for the status-manager
 * workflow subsystem. That updater then runs once.
 */
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.Common.ComponentStatus;
using Ellavan.O365.ExchangeOnline.ConfigurationServerHelpers;
using Ellavan.O365.ExchangeOnline.Resources;
using System;

namespace Ellavan.O365.ExchangeOnline
{
    public static class StatusUpdaterService
    {
        public static void UpdateStatus(Guid containerId)
        {
            var configurationProvider = new CommonContainerConfigurationProvider(containerId, ExchangeOnlineConfigurationProvider.ExchangeOnlineAuditedSystemGuid);
            var configuration = configurationProvider.GetConfiguration();
            var statusManager = new RepositoryPathManager(containerId, configuration.CommonSettings.AuditArchive.ShortTermArchivePath);
            var statusFolderPath = statusManager.GetStatusDirectoryPath();
            var componentStatusUpdater = ComponentStatusUpdaterFactory.CreateStatusUpdater(containerId, ExchangeOnlineConfigurationProvider.ExchangeOnlineAuditedSystemGuid, TechnicalResources.StatusManagerWorkflowSubsystem, new DirectoryComponentStatusReader(configuration.Id, configuration.ScopeCommonSettings, statusFolderPath));
            componentStatusUpdater.UpdateStatus();
        }
    }
}
