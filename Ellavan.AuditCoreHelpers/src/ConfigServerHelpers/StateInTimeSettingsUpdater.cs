/*
 * Copies the four state-in-time settings into a caller's StateInTimeSettings object through a new
 * StateInTimeSettingsLoader. A missing or failing settings node therefore yields the loader's
 * defaults instead of an exception.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using System;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class StateInTimeSettingsUpdater
    {
        protected readonly IConfigServer configServer;
        protected readonly Guid containerGuid;
        protected readonly Guid auditedSystemGuid;

        public StateInTimeSettingsUpdater(IConfigServer configServer, Guid containerGuid, Guid auditedSystemGuid)
        {
            this.configServer = configServer;
            this.containerGuid = containerGuid;
            this.auditedSystemGuid = auditedSystemGuid;
        }

        public void UpdateSettings(StateInTimeSettings settings)
        {
            // One loader per call, so the settings node is looked up at most once for the four
            // reads.
            StateInTimeSettingsLoader loader = new StateInTimeSettingsLoader(configServer, containerGuid, auditedSystemGuid);

            settings.Enabled = loader.Enabled;
            settings.IncrementalUpdate = loader.IncrementalUpdate;
            settings.ImportDays = loader.ImportDays;
            settings.EffectivePermissions = loader.EffectivePermissions;
        }
    }
}
