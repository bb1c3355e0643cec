/*
 * Fills a StateInTimeSettings object from the configuration server. It builds a
 * StateInTimeSettingsLoader for the stored container and audited system and copies the loader's
 * four values into the object.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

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
        
        /// <summary>
        /// Each call creates a new loader, so the node is looked up again and the values reflect
        /// the server at the time of the call. A null settings argument throws
        /// NullReferenceException.
        /// </summary>
        public void UpdateSettings(StateInTimeSettings settings)
        {
            StateInTimeSettingsLoader settingsLoader = new StateInTimeSettingsLoader(configServer, containerGuid, auditedSystemGuid);
            settings.Enabled = settingsLoader.Enabled;
            settings.IncrementalUpdate = settingsLoader.IncrementalUpdate;
            settings.ImportDays = settingsLoader.ImportDays;
            settings.EffectivePermissions = settingsLoader.EffectivePermissions;
        }
        
    }
}
