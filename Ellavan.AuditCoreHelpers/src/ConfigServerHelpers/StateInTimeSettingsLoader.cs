/*
 * Reads state-in-time settings for one audited system in a container and tolerates a missing node.
 * The node lookup is attempted once; any exception it throws is swallowed. Each property then
 * falls back to its default: disabled, incremental update on, one import day, effective
 * permissions on.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using System;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class StateInTimeSettingsLoader
    {
        protected readonly IConfigServer configServer;
        protected readonly Guid containerGuid;
        protected readonly Guid auditedSystemGuid;
        /// <summary>
        /// Records that the lookup was attempted, so a null or failed result is not retried.
        /// </summary>
        protected bool nodeInitialized;
        protected IACNode stateInTimeSettingsNode;

        public StateInTimeSettingsLoader(IConfigServer configServer, Guid containerGuid, Guid auditedSystemGuid)
        {
            this.configServer = configServer;
            this.containerGuid = containerGuid;
            this.auditedSystemGuid = auditedSystemGuid;
        }

        public IACNode StateInTimeSettingsNode
        {
            get
            {
                // Once nodeInitialized is set, the provider is never called again, even if the
                // stored node is null.
                if (!nodeInitialized && stateInTimeSettingsNode == null)
                {
                    try
                    {
                        stateInTimeSettingsNode = EllavanAuditorNodesProvider.GetContainerStateInTimeSettingsNode(configServer, containerGuid, auditedSystemGuid);
                    }
                    catch
                    {
                    }
                    nodeInitialized = true;
                }
                return stateInTimeSettingsNode;
            }
        }


        /// <summary>
        /// The null-coalescing operator supplies the default both when the node is missing and
        /// through the attribute default when the attribute is missing.
        /// </summary>
        public bool Enabled => StateInTimeSettingsNode?.GetAttributeBool(ConfigServerNames.ContainerEnabled, false) ?? false;
        public bool IncrementalUpdate => StateInTimeSettingsNode?.GetAttributeBool(ConfigServerNames.ContainerIncrementalUpdate, true) ?? true;
        public int ImportDays => StateInTimeSettingsNode?.GetAttributeInt32(ConfigServerNames.DaysFilterName, 1) ?? 1;
        public bool EffectivePermissions => StateInTimeSettingsNode?.GetAttributeBool(ConfigServerNames.ContainerEffectivePermissions, true) ?? true;
    }
}
