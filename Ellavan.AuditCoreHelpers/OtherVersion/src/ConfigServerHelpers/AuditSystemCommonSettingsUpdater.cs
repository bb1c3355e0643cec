/*
 * Fills an AuditSystemCommonSettings object in place from several loaders that all share one
 * configuration server. Per-system flags come from AuditSystemLoader. Container identity and
 * summary recipients come from ContainerConfigurationLoader. Attachment options come from
 * SummaryNotificationConfigurationLoader, and state-in-time settings come through
 * StateInTimeSettingsUpdater. New loaders are built on every call, so nothing is cached between
 * calls.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class AuditSystemCommonSettingsUpdater
    {
        #region Constructors

        public AuditSystemCommonSettingsUpdater(IConfigServer configServer, Guid auditSystem, Guid containerGuid)
        {
            _auditSystem = auditSystem;
            _containerGuid = containerGuid;
            _configServer = configServer;
        }

        #endregion
        #region Public Methods

        public void UpdateAuditSystemCommonSettings(AuditSystemCommonSettings settings)
        {
            AuditSystemLoader loader = new AuditSystemLoader(_configServer, _auditSystem, _containerGuid);
            // Enabled is true only if both the system's and the container's Enabled attributes are
            // true when both exist. When only one exists, that one alone decides.
            settings.Enabled = loader.Enabled;
            settings.AutoAudit = loader.AutoAudit;
            settings.Agents = loader.Agents;
            settings.Membership = loader.Membership;
            settings.Logon = loader.Logon;
            settings.ScomIntegration = loader.ScomIntegration;

            //set container settings
            ContainerConfigurationLoader containerLoader = new ContainerConfigurationLoader(_configServer, _containerGuid);
            settings.ContainerId = containerLoader.ContainerId;
            settings.ContainerName = containerLoader.ContainerName;
            // Clearing first makes repeated calls on the same settings object replace the
            // recipients instead of appending duplicates.
            settings.SummaryReportRecipients.Clear();
            settings.SummaryReportRecipients.AddRange(containerLoader.SummaryReportRecipients);
            SummaryNotificationConfigurationLoader summaryLoader = new SummaryNotificationConfigurationLoader(_configServer, _containerGuid);
            settings.AttachDetailsAsCSV = summaryLoader.AttachDetailsAsCSV;
            settings.CompressAttachments = summaryLoader.CompressAttachments;

            // This constructor takes the container GUID before the audit-system GUID, the reverse
            // of AuditSystemLoader's order, so keep the arguments in this order when editing.
            StateInTimeSettingsUpdater updater = new StateInTimeSettingsUpdater(_configServer, _containerGuid, _auditSystem);
            updater.UpdateSettings(settings.StateInTimeSettings);
        }

        #endregion
        private readonly Guid _auditSystem;

        private readonly Guid _containerGuid;

        private readonly IConfigServer _configServer;
    }
}
