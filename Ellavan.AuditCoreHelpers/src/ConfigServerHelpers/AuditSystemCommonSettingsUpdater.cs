/*
 * Fills an audit system settings object for one container by reading several loaders in turn. The
 * audit system loader supplies the enable and feature flags, the container loader supplies the
 * identity and report recipients, and the summary notification loader supplies the attachment
 * options. A state-in-time updater then fills the nested settings.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class AuditSystemCommonSettingsUpdater
    {
        private readonly IConfigServer configServer;
        private readonly Guid auditSystem;
        private readonly Guid containerId;

        public AuditSystemCommonSettingsUpdater(IConfigServer configServer, Guid auditSystem, Guid containerGuid)
        {
            this.auditSystem = auditSystem;
            containerId = containerGuid;
            this.configServer = configServer;
        }

        public void UpdateAuditSystemCommonSettings(AuditSystemCommonSettings settings)
        {
            // A new loader is built on every call and caches its nodes only within itself, so each
            // call fetches the nodes from the configuration server again.
            var auditSystemConfigurationLoader = new AuditSystemLoader(configServer, auditSystem, containerId);
            settings.Enabled = auditSystemConfigurationLoader.Enabled;
            settings.AutoAudit = auditSystemConfigurationLoader.AutoAudit;

            settings.Agents = auditSystemConfigurationLoader.Agents;
            settings.Membership = auditSystemConfigurationLoader.Membership;
            settings.Logon = auditSystemConfigurationLoader.Logon;
            settings.ScomIntegration = auditSystemConfigurationLoader.ScomIntegration;

            var containerLoader = new ContainerConfigurationLoader(configServer, containerId);
            settings.ContainerId = containerLoader.ContainerId;
            settings.ContainerName = containerLoader.ContainerName;
            // The list is cleared before adding, so repeated calls replace the recipients instead
            // of appending duplicates.
            settings.SummaryReportRecipients.Clear();
            settings.SummaryReportRecipients.AddRange(containerLoader.SummaryReportRecipients);

            var notificationConfigurationLoader = new SummaryNotificationConfigurationLoader(configServer, containerId);
            settings.AttachDetailsAsCSV = notificationConfigurationLoader.AttachDetailsAsCSV;
            settings.CompressAttachments = notificationConfigurationLoader.CompressAttachments;

            var stateInTimeSettingsUpdater = new StateInTimeSettingsUpdater(configServer, containerId, auditSystem);
            stateInTimeSettingsUpdater.UpdateSettings(settings.StateInTimeSettings);
        }
    }
}
